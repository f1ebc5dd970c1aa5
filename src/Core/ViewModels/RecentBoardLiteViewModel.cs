/*
 * Acts as a board list item but reports a recent-board tracking event instead of board selection
 * when tapped.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
    public class RecentBoardLiteViewModel : BoardLiteViewModel
    {
        public RecentBoardLiteViewModel(BoardLite boardLite) : base(boardLite)
        {
        }

        public override Tracking.NewSuperFamousTrackingEvent TappedTrackingEvent 
            => Tracking.TrackingEvents.RecentBoardTapped;
    }
}
