/*
 * Wraps a BoardLite as a bindable list item. Id, Title and Description are copied into private
 * fields at construction and changed through SetField afterwards, so later edits do not alter the
 * wrapped BoardLite. As a sectioned-list item it is never a header, uses its title as header text,
 * and is enabled exactly when IsAvailableOffline is true. Subclasses can override the tracking
 * event reported on tap.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ViewModels
{
    public class BoardLiteViewModel : ObservableBase, ISectionedListItem
    {
        private long _id;
        private string _title;
        private string _description;
        private bool _isAvailableOffline;

        public BoardLiteViewModel(BoardLite boardLite)
        {
            BoardLite = boardLite;
            _id = boardLite.Id;
            _title = boardLite.Title;
            _description = boardLite.Description;
            // Every board starts marked as available offline, so each item starts enabled.
            _isAvailableOffline = true;
        }

        public long Id
        {
            get { return _id; }
            set { SetField(ref _id, value, "Id"); }
        }

        public string Title
        {
            get { return _title; }
            set { SetField(ref _title, value, "Title"); }
        }

        public string Description
        {
            get { return _description; }
            set { SetField(ref _description, value, "Description"); }
        }

        public bool IsAvailableOffline
        {
            get { return _isAvailableOffline; }
            set { SetField(ref _isAvailableOffline, value, "IsAvailableOffline"); }
        }
        public BoardLite BoardLite { get; }

        public virtual NewSuperFamousTrackingEvent TappedTrackingEvent 
            => TrackingEvents.BoardSelected;

        public bool IsHeader => false;

        public string HeaderTitle => Title;

        public bool IsEnabled => IsAvailableOffline;
    }
}
