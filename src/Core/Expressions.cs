/*
 * Shared predicates for user lists: a case-insensitive name match in which a null filter accepts
 * every non-null user, and two tests on selection state.
 */
using System;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core
{
    public static class Expressions
    {
        public static Func<User, string, bool> UserFullNameFilter = (u, f) => u != null && (f == null || u.FullName.ToLowerInvariant().Contains(f.ToLowerInvariant()));
        public static Func<UserViewModel, bool> AssignedUsersFilter = u => u != null && u.IsSelected;
        public static Func<UserViewModel, bool> UnAssignedUsersFilter = u => u != null && !u.IsSelected;
    }
}
