/*
 * Sends a tracking event to Google Analytics with the event's category, a message built from the
 * event as the action, and, when an identity exists for the user context, that identity as JSON in
 * the label. An empty action is rejected before the hit is built.
 */
using Android.Gms.Analytics.HitBuilders;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;

namespace JalvaLix.Droid.Tracking
{
	public class GoogleAnalyticsTracker : GoogleAnalyticsTrackerBase
	{
		public override void TrackEvent(NewSuperFamousTrackingEvent @event, UserContext userContext)
		{
			var category = @event.Category;
			var action = TrackingHelper.AsTrackingMessage(@event);

			var identity = GetTrackingIdentity(userContext);
			
			Throw.IfNullOrEmpty(() => action);

			var eventBuilder = new EventBuilder();
			eventBuilder.SetCategory(category.ToString());
			eventBuilder.SetAction(action);

			if (identity != null)
			{
				eventBuilder.SetLabel(ObjectSerializer.ToJsonOrEmptyString(identity));
			}

			JalvaLixGoogleAnalytics.Tracker.Send(eventBuilder.Build());
		}
	}
}
