/*
 * Wraps one comment and reports whether it can be edited right now. It combines the permission
 * passed in with current connectivity, raises a CanEdit change whenever connectivity changes, and
 * unhooks from the reachability manager on dispose.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Core.ViewModels
{
    public class CommentViewModel : ObservableBase
    {
        readonly Comment _comment;
        readonly bool _canEdit;
        readonly IReachabilityManager _reachabilityManager;
        
        public CommentViewModel(Comment comment, bool canEdit, IReachabilityManager reachabilityManager)
        {
            _reachabilityManager = reachabilityManager;
            _canEdit = canEdit;
            _comment = comment;

            // While subscribed, the reachability manager holds a reference to this instance.
            // Dispose(true) removes it.
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
        }

        public Comment Comment { get { return _comment; } }

        public bool CanEdit
        {
            // Worked out on every read, so it returns false while offline, whatever _canEdit
            // holds.
            get { return _canEdit && _reachabilityManager.HasConnection; }
        }

        void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            OnPropertyChanged("CanEdit");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            }

            base.Dispose(disposing);
        }
    }
}
