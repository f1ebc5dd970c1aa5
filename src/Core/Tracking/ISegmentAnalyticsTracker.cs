/*
 * Identifies a user to Segment analytics and tracks events for that user.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Tracking
{
    public interface ISegmentAnalyticsTracker
    {
        void Identify(UserContext userContext);
        void Track(NewSuperFamousTrackingEvent @event, UserContext userContext);
    }
}
