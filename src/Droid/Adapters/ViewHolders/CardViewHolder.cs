/*
 * Caches the child views of a card row, grouped into title and header bar, a progress summary, an
 * external id, an info bar with avatars and user count, and icons for size, priority, blocked
 * state, tags and due date. Deriving from Java.Lang.Object lets it be kept in a View's Tag.
 */
using Android.Widget;
using Android.Runtime;

namespace JalvaLix.Droid.Adapters.ViewHolders
{
    public class CardViewHolder : Java.Lang.Object
    {
        public RelativeLayout CardRelativeLayout { get; set; }
        public TextView CardTitle { get; set; }

        public RelativeLayout CardHeaderBar { get; set; }

        /// <summary>
        /// Views of the progress summary: its icon, a stats-unavailable text, completed and total
        /// counts with their joining text, and a progress bar.
        /// </summary>
        public RelativeLayout CardProgressSummary { get; set; }
        public ImageView CardProgressSummaryIcon { get; set; }
        public TextView CardProgressSummaryStatsUnavailable { get; set; }
        public TextView CardProgressSummaryOfText { get; set; }
        public TextView CardProgressSummaryCompleted { get; set; }
        public TextView CardProgressSummaryTotal { get; set; }
        public ProgressBar CardProgressSummaryProgressBar { get; set; }

        public TextView ExternalCardId { get; set; }

        /// <summary>
        /// Container with a primary and secondary avatar and a text for the count of further users.
        /// </summary>
        public LinearLayout InfoBarLeft { get; set; }
        public ImageView PrimaryAvatar { get; set; }
        public ImageView SecondaryAvatar { get; set; }
        public TextView AdditionalUserCount { get; set; }

        public ImageView CardIcon { get; set; }
        public TextView CardSize { get; set; }
        public ImageView PriorityIcon { get; set; }
        public ImageView BlockedIcon { get; set; }
        public ImageView TagIcon { get; set; }
        public ImageView DueDateIcon { get; set; }
        public TextView DueDateText { get; set; }

        public LinearLayout CardSizeContainer { get; set; }
        public LinearLayout CardSizeLayout { get; set; }

        public CardViewHolder() { }
    }
}
