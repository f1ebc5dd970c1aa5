/*
 * Base class for analytics trackers that derives a host name and user id pair from the user
 * context for subclasses' TrackEvent implementations.
 */
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Tracking
{
    public abstract class GoogleAnalyticsTrackerBase : IGoogleAnalyticsTracker
    {
        public abstract void TrackEvent(NewSuperFamousTrackingEvent @event, UserContext userContext);

        protected GoogleAnalyticsTrackerBase()
        {
        }

        /// <summary>
        /// A null context yields an identity whose properties are both null. A missing account or
        /// organization gives an empty host name, and a missing user gives an empty user id.
        /// </summary>
        protected TrackingIdentity GetTrackingIdentity(UserContext userContext)
        {
            if (userContext == null)
            {
                return new TrackingIdentity();
            }

            var hostName = userContext.JalvaLixAccount != null && userContext.JalvaLixAccount.Organization != null ? userContext.JalvaLixAccount.Organization.HostName : string.Empty;
            var userId = userContext.User != null ? userContext.User.Id.ToString() : string.Empty;

            return new TrackingIdentity
            {
                OrgHostName = hostName,
                UserId = userId,
            };
        }

        protected class TrackingIdentity
        {
            public TrackingIdentity()
            {
            }

            public string OrgHostName { get; set; }

            public string UserId { get; set; }
        }
    }
}
