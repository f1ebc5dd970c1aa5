/*
 * Sends analytics events to up to three sinks and maps UI values to predefined events. Track marks
 * events raised without a network connection. It always sends to the Google Analytics tracker and
 * Xamarin Insights, and sends to Segment only when application settings enable it. The trackers,
 * settings and reachability manager are resolved once from the TinyIoC container and shared by
 * every call.
 */
using System;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using TinyIoC;
using Xamarin;

namespace JalvaLix.Core.Tracking
{
    public static class TrackingHelper
    {
        private static IReachabilityManager _reachabilityManager;
        private static readonly IGoogleAnalyticsTracker _googleAnalyticsTracker;
        private static readonly ISegmentAnalyticsTracker _segmentAnalyticsTracker;
        private static readonly IApplicationSettings _applicationSettings;

        /// <summary>
        /// Runs on first use of the class, so the container must hold these four registrations
        /// before any tracking call.
        /// </summary>
        static TrackingHelper()
        {
            _googleAnalyticsTracker = TinyIoCContainer.Current.Resolve<IGoogleAnalyticsTracker>();
            _segmentAnalyticsTracker = TinyIoCContainer.Current.Resolve<ISegmentAnalyticsTracker>();
            _applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        }

        public static void Track(NewSuperFamousTrackingEvent @event, UserContext userContext)
        {
            // A missing reachability manager is treated as online. Offline events get the Offline
            // parameter here and an "(offline)" suffix from AsTrackingMessage.
            if (_reachabilityManager != null && !_reachabilityManager.HasConnection)
            {
                @event.WithParameter(TrackingParameters.Offline, "true");
            }

            _googleAnalyticsTracker.TrackEvent(@event, userContext);
            // Page-category events reach Insights prefixed with "Viewed ". A message "Board"
            // becomes "Viewed Board", or "Viewed Board (offline)" without a connection.
            Insights.Track(@event.Category == TrackingCategory.Pages ? string.Format("Viewed {0}", @event.AsTrackingMessage()) : @event.AsTrackingMessage());

            if (_applicationSettings.SegmentAnalyticsEnabled)
            {
                _segmentAnalyticsTracker.Track(@event, userContext);
            }
        }

        /// <summary>
        /// Tracks the event for the current user context.
        /// </summary>
        public static void Track(NewSuperFamousTrackingEvent @event)
        {
            Track(@event, JalvaLixApp.UserContext);
        }

        public static void Identify(UserContext userContext)
        {
            if (_applicationSettings.SegmentAnalyticsEnabled)
            {
                _segmentAnalyticsTracker.Identify(userContext);
            }
        }

        public static string AsTrackingMessage(this NewSuperFamousTrackingEvent @event)
        {
            if (_reachabilityManager != null && !_reachabilityManager.HasConnection)
                return string.Format("{0} (offline)", @event.Message);

            return @event.Message;
        }

        public static NewSuperFamousTrackingEvent ToPageName(this CardProgress cardProgress)
        {
            switch (cardProgress)
            {
                case CardProgress.Todo:
                    return TrackingEvents.TasksToDo;
                case CardProgress.Doing:
                    return TrackingEvents.TasksDoing;
                case CardProgress.Done:
                    return TrackingEvents.TasksDone;
                default:
                    throw new NotImplementedException("A page has not been setup for this tracking scenario.");
            }
        }

        public static NewSuperFamousTrackingEvent AsTrackingEvent(this LaneActionType laneActionType)
        {
            switch (laneActionType)
            {
                case LaneActionType.AddOrDropCard:
                    return TrackingEvents.MoveCardEndOfLaneWithDropCard;
                case LaneActionType.Lane:
                    return TrackingEvents.MoveCardEndOfLaneWithLaneBody;
                case LaneActionType.LaneHeader:
                    return TrackingEvents.MoveCardEndOfLaneWithLaneHeader;
                default:
                    // Lane action types with no matching move-card event throw
                    // NotSupportedException.
                    throw new NotSupportedException(string.Format("LaneActionType {0} is not supported for tracking.", laneActionType));
            }
        }
    }
}
