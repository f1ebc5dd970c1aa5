/*
 * Tracking event in the Actions category; its segmentEvent is passed as both SegmentEvent and
 * SegmentAction.
 */
namespace JalvaLix.Core.Tracking
{
    public class ActionTrackingEvent : NewSuperFamousTrackingEvent 
    {
        public ActionTrackingEvent(string description, SegmentCategory segmentCategory, string segmentEvent, string segmentContext = "")
            : base(TrackingCategory.Actions, description, segmentCategory, segmentEvent, segmentEvent, segmentContext)
        {
        }
    }
}
