/*
 * Caches the child views of an assigned-user row; deriving from Java.Lang.Object lets it be stored
 * in a View's Tag.
 */
using Android.Widget;
using Android.Runtime;

namespace JalvaLix.Droid.Adapters.ViewHolders
{
    public class AssignedUsersViewHolder : Java.Lang.Object
    {
        public CheckBox CheckBox { get; set; }
        public TextView IconText { get; set; }
        public CheckableLinearLayout IconCheckableLayout { get; set; }
        public ImageView Avatar { get; set; }

        public AssignedUsersViewHolder() { }
    }
}
