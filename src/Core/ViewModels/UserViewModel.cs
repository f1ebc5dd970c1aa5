/*
 * Wraps a User for the assignment list. It remembers whether the user was assigned at the start
 * and whether the user may be assigned, and it holds the current selection.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Core.ViewModels
{
    public class UserViewModel : ObservableBase, ISelectable
    {
        private bool _isSelected;

        public UserViewModel(User user, bool isAssignable, bool isAssigned)
        {
            User = user;
            IsAssignable = isAssignable;
            IsAssigned = isAssigned;

            IsSelected = IsAssigned;
        }

        public bool IsAssigned { get; private set; }
        public bool IsAssignable { get; private set; }
        public User User { get; private set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value); }
        }

        public bool IsEnabled
        {
            // A selected user stays enabled so the selection can be cleared even when not
            // assignable. Once cleared, an unassignable user becomes disabled.
            get { return IsAssignable || IsSelected; }
        }
    }
}
