/*
 * Backs a list for choosing which board users are assigned to a card. The constructor merges users
 * allowed to be assigned with those already assigned, sorts them by full name and wraps each in a
 * UserViewModel whose selection starts as its assignment. Users is recomputed on every read from
 * the name filter and the Assigned/Unassigned/All toggle, and changing either raises a "Users"
 * notification. Each selection change publishes a menu message that reflects IsDirty, and Dispose
 * removes the handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ViewModels
{
    public class UsersViewModel : ObservableBase
    {
        private string _filter;
        private Toggle _toggle;
        private readonly List<UserViewModel> _users;
        private readonly IMessageService _messageService;

        public UsersViewModel(Board board, Card card, ISecurityService securityService, IMessageService messageService)
        {
            _messageService = messageService;

            var assignableUsers = securityService.GetUsersHavingPermission(BoardAction.AssignedToCard, board);
            var assignedUsers = board.BoardUsers.Where(u => card.AssignedUserIds.Contains(u.Id)).ToList();
            _toggle = Toggle.All;
            // Union drops users found in both lists under User's equality. The two flags record
            // membership in each source list, so an assigned user without the permission still
            // appears, with IsAssignable false.
            _users = assignableUsers.Union(assignedUsers).OrderBy(u => u.FullName).Select(u => new UserViewModel(u, assignableUsers.Contains(u), assignedUsers.Contains(u))).ToList();

            foreach (var user in _users)
                user.PropertyChanged += OnUserPropertyChanged;
        }

        public enum Toggle
        {
            Assigned,
            Unassigned,
            All
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                SetField(ref _filter, value);
                OnPropertyChanged("Users");
            }
        }

        public Toggle ToggleBy
        {
            get { return _toggle; }
            set
            {
                SetField(ref _toggle, value);
                OnPropertyChanged("Users");
            }
        }

        public bool IsDirty
        {
            // True when any selection differs from the starting assignment, such as an assigned
            // user now cleared or a new user now selected.
            get { return _users.Any(u => (u.IsSelected && !u.IsAssigned) || (!u.IsSelected && u.IsAssigned)); }
        }

        public List<UserViewModel> Users
        {
            get
            {
                // Builds an expression that calls Expressions.UserFullNameFilter with u.User and
                // this.Filter. Filter is read when ToList runs, and a null or empty filter keeps
                // every user.
                var root = Expression.Parameter(typeof(UserViewModel), "u");
                var users = _users.AsQueryable().Where(
                            Expression.Lambda<Func<UserViewModel, bool>>(
                                Expression.Invoke(
                                    Expression.Field(null, typeof(Expressions), "UserFullNameFilter"),
                                    Expression.Property(root, typeof(UserViewModel).GetMethod("get_User")),
                                    Expression.Property(Expression.Constant(this), typeof(UsersViewModel).GetMethod("get_Filter"))
                                    ), root));

                switch (ToggleBy)
                {
                    case Toggle.Assigned:
                        // Passing a Func switches to in-memory LINQ, and AsQueryable restores the
                        // type so the variable can be reassigned.
                        users = users.Where(Expressions.AssignedUsersFilter).AsQueryable();
                        break;
                    case Toggle.Unassigned:
                        users = users.Where(Expressions.UnAssignedUsersFilter).AsQueryable();
                        break;
                    default:
                        break;
                }

                return users.ToList();
            }
        }

        public List<UserViewModel> SelectedUsers
        {
            get { return _users.Where(u => u.IsSelected).ToList(); }
        }

        public void ResetFilter()
        {
            Filter = string.Empty;
        }

        private void OnUserPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Done when selections differ from the start, Back when they match it again.
                _messageService.Publish(new EditCardPropertyMenuMessage(this, IsDirty ? MenuOption.Done : MenuOption.Back));
                // Raised because a selection change can move a user into or out of the Assigned or
                // Unassigned view.
                OnPropertyChanged("Users");
                if (!string.IsNullOrEmpty(Filter)) TrackingHelper.Track(TrackingEvents.UsersFiltered, JalvaLixApp.UserContext);
                if (ToggleBy == Toggle.Assigned) TrackingHelper.Track(TrackingEvents.UsersToggledByAssigned, JalvaLixApp.UserContext);
                else if (ToggleBy == Toggle.Unassigned) TrackingHelper.Track(TrackingEvents.UsersToggledByUnassigned, JalvaLixApp.UserContext);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var user in _users)
                    user.PropertyChanged -= OnUserPropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
