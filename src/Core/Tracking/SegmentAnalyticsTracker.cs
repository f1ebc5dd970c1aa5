/*
 * Sends identify, screen and track calls to the Segment client, attaching a shared Options object
 * whose context lists OS, device and app version. Page-category events become screen calls and all
 * others become track calls, each with properties built from the event's Segment fields. Events
 * without a user id are sent under one anonymous id that stays fixed for the life of the process.
 */
using System;
using System.Collections.Generic;
using Segment;
using Segment.Model;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Tracking
{
    public class SegmentAnalyticsTracker : ISegmentAnalyticsTracker
    {
        /// <summary>
        /// Created once per process, so all anonymous events share it until restart.
        /// </summary>
        private static readonly Guid anonymousGuid = Guid.NewGuid();

        /// <summary>
        /// Built once in the constructor and reused for every call, so changes made to it, such as
        /// the anonymous id, persist across calls.
        /// </summary>
        private Options trackingOptions;

        public SegmentAnalyticsTracker()
        {
            // ISystemInfoProvider must be registered in the TinyIoC container before this tracker
            // is constructed.
            var systemInfoProvider = TinyIoC.TinyIoCContainer.Current.Resolve<ISystemInfoProvider>();
            trackingOptions = new Options();
            trackingOptions.Context
                .Add("os", new Dictionary<string, string>
                {
                    { "name", systemInfoProvider.SystemInfo.OS },
                    { "version", systemInfoProvider.SystemInfo.Version }
                })
                .Add("device", new Dictionary<string, string>
                {
                    { "model", systemInfoProvider.SystemInfo.Device },
                    { "brand", systemInfoProvider.SystemInfo.Brand },
                    { "manufacturer", systemInfoProvider.SystemInfo.Manufacturer }
                })
                .Add("app", new Dictionary<string, string>
                {
                    { "version", systemInfoProvider.SystemInfo.ApplicationVersion }
                });
        }

        public void Identify(UserContext userContext)
        {
            // User, account and organization are all dereferenced below, so each is checked with
            // Throw.IfAnyNull first.
            Throw.IfAnyNull(() => userContext, () => userContext.User, () => userContext.JalvaLixAccount, () => userContext.JalvaLixAccount.Organization);

            Analytics.Client.Identify(userContext.User.Id.ToString(), new Traits
            {
                { "hostName", userContext.JalvaLixAccount.Organization.HostName },
                { "email", userContext.User.EmailAddress }
            }, trackingOptions);
        }

        public void Track(NewSuperFamousTrackingEvent @event, UserContext userContext)
        {
            // A null context or user yields null, which takes the anonymous path.
            string userId = userContext?.User?.Id.ToString();

            if (string.IsNullOrEmpty(userId))
            {
                // Sets the anonymous id on the shared options; nothing in this class removes it
                // afterwards.
                trackingOptions.SetAnonymousId(anonymousGuid.ToString());
            }

            if (@event.Category == TrackingCategory.Pages)
            {
                Analytics.Client.Screen(userId, @event.SegmentEvent, GetProperties(@event), trackingOptions);
            }
            else
            {
                Analytics.Client.Track(userId, @event.SegmentEvent, GetProperties(@event), trackingOptions);
            }
        }

        private Properties GetProperties(NewSuperFamousTrackingEvent @event)
        {
            // Both category and lkObject receive the SegmentCategory description. lkMetaData stays
            // null until a parameter has been added to the event.
            return new Properties
            {
                { "category", @event.SegmentCategory.GetDescription() },
                { "lkObject", @event.SegmentCategory.GetDescription() },
                { "lkAction", @event.SegmentAction },
                { "lkContext", @event.SegmentContext },
                { "lkMetaData", @event.SegmentMetaData },
            };
        }
    }
}
