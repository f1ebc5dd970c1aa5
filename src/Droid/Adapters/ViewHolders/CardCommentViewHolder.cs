/*
 * Caches the views of one comment row so CardCommentsAdapter finds them once at inflation and
 * reads them back from the row's Tag on reuse.
 */
using Android.Widget;
using Android.Runtime;
using Android.Views;

namespace JalvaLix.Droid.Adapters.ViewHolders
{
    public class CardCommentViewHolder : Java.Lang.Object
    {
        public View TopSpacer { get; set; }

        public TextView CommentText { get; set; }
        public TextView NameText { get; set; }
        public TextView DatetimeText { get; set; }
        public View Seperator { get; set; }
        public ImageView EditIcon { get; set; }
        public ImageView Avatar { get; set; }

        public CardCommentViewHolder() { }
    }
}
