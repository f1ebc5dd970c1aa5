/*
 * Sends a tracking event to Google Analytics together with a user context.
 */
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Interfaces
{
	public interface IGoogleAnalyticsTracker
	{
		void TrackEvent (NewSuperFamousTrackingEvent @event, UserContext userContext);
	}
}
