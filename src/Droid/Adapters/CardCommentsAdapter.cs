/*
 * Binds comment view models to list rows that show the comment text, author, post time, an edit
 * icon and an avatar. UpdateDataSet swaps in a new list and asks the list view to rebind. GetView
 * reuses recycled rows through a view holder kept in the row's Tag, uses the row position to show
 * a top spacer and separators, and loads the author's avatar from a URL. The enableClickListeners
 * flag, toggled by RegisterClickListeners and UnregisterClickListeners, decides together with each
 * comment's CanEdit whether the edit icon gets the fragment as its click listener.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Widget;
using Koush;
using JalvaLix.Core;
using JalvaLix.Core.Converters;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Extensions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid;
using JalvaLix.Droid.Adapters.ViewHolders;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using Android.Support.V4.Content;

namespace JalvaLix.Droid.Adapters
{
    public class CardCommentsAdapter : BaseAdapter<CommentViewModel>
    {
        private static readonly ILog log = LogManager.GetLogger( typeof( CardCommentsAdapter ) );

        /// <summary>
        /// Starts empty so Count is 0 before the first UpdateDataSet; afterwards it is the caller's
        /// list object itself.
        /// </summary>
        private List<CommentViewModel> _comments;
        private readonly Activity _activity;
        private readonly CardCommentsFragment cardCommentsFragment;
        private bool enableClickListeners;
        /// <summary>
        /// Loaded once in the constructor and shared by every row as the avatar placeholder.
        /// </summary>
        private readonly Drawable defaultAvatar;

        public CardCommentsAdapter( Activity activity, CardCommentsFragment fragment )
        {
            _activity = activity;
            cardCommentsFragment = fragment;

            _comments = new List<CommentViewModel>();

            enableClickListeners = true;

            defaultAvatar = ContextCompat.GetDrawable( activity, Resource.Drawable.person );
        }

        /// <summary>
        /// A null list is ignored and the current comments stay shown.
        /// </summary>
        public void UpdateDataSet( List<CommentViewModel> comments )
        {
            if ( comments == null )
            {
                return;
            }

            log.Info( "UpdateDataSet called. Previous comments count = {0}, incoming comments count = {1}.", _comments.Count, comments.Count );

            _comments = comments;
            NotifyDataSetChanged();

            log.Info( "UpdateDataSet completed." );
        }

        public override int Count
        {
            get
            {
                return _comments.Count;
            }
        }

        public override Java.Lang.Object GetItem( int position )
        {
            return _comments[ position ].ToJavaObject();
        }

        /// <summary>
        /// Ids equal positions, so they change whenever the list is replaced.
        /// </summary>
        public override long GetItemId( int position )
        {
            return position;
        }

        public override CommentViewModel this[ int position ]
        {
            get
            {
                return _comments[ position ];
            }
        }

        public override View GetView( int position, View convertView, ViewGroup parent )
        {
            // 51 dip converted to pixels for this screen, used as the target size for the decoded
            // reply bitmap.
            int height = ( int )TypedValue.ApplyDimension( ComplexUnitType.Dip, 51, _activity.Resources.DisplayMetrics );
            int width = ( int )TypedValue.ApplyDimension( ComplexUnitType.Dip, 51, _activity.Resources.DisplayMetrics );

            CommentViewModel comment = _comments[ position ];

            View row = convertView;
            View cardCommentTopSpacerView;
            TextView cardCommentText;
            TextView cardCommentNameText;
            TextView cardCommentDatetimeText;
            View cardCommentSeperatorView;
            ImageView cardCommentEditIcon;
            ImageView cardCommentAvatar;
            // New rows are inflated and their views cached in a CardCommentViewHolder; recycled
            // rows must carry that holder in their Tag or the cast fails.
            if ( convertView == null )
            {
                row = _activity.LayoutInflater.Inflate( Resource.Layout.ListRowCardComment, parent, false );
                cardCommentTopSpacerView = row.FindViewById<View>( Resource.Id.cardCommentTopSpacerView );
                cardCommentText = row.FindViewById<TextView>( Resource.Id.cardCommentText );
                cardCommentNameText = row.FindViewById<TextView>( Resource.Id.cardCommentName );
                cardCommentDatetimeText = row.FindViewById<TextView>( Resource.Id.cardCommentTime );
                cardCommentSeperatorView = row.FindViewById<View>( Resource.Id.cardCommentSeperatorView );
                cardCommentEditIcon = row.FindViewById<ImageView>( Resource.Id.cardCommentEditIcon );
                cardCommentAvatar = row.FindViewById<ImageView>( Resource.Id.cardCommentAvatar );
                var holder = new CardCommentViewHolder
                {
                    TopSpacer = cardCommentTopSpacerView,
                    CommentText = cardCommentText,
                    NameText = cardCommentNameText,
                    DatetimeText = cardCommentDatetimeText,
                    Seperator = cardCommentSeperatorView,
                    EditIcon = cardCommentEditIcon,
                    Avatar = cardCommentAvatar
                };
                row.Tag = holder;
            }
            else
            {
                var holder = ( CardCommentViewHolder )convertView.Tag;
                cardCommentTopSpacerView = holder.TopSpacer;
                cardCommentText = holder.CommentText;
                cardCommentNameText = holder.NameText;
                cardCommentDatetimeText = holder.DatetimeText;
                cardCommentSeperatorView = holder.Seperator;
                cardCommentEditIcon = holder.EditIcon;
                cardCommentAvatar = holder.Avatar;
            }

            row.LongClickable = false;

            // Only the first row shows the top spacer, and the separator is hidden under the last
            // row; with 3 comments, rows 0 and 1 get a separator and row 2 does not.
            cardCommentTopSpacerView.Visibility = ( position == 0 ) ? ViewStates.Visible : ViewStates.Gone;
            cardCommentText.Text = comment.Comment.Text;
            cardCommentNameText.Text = comment.Comment.PostedByFullName;
            cardCommentDatetimeText.Text = comment.Comment.PostDate;
            cardCommentSeperatorView.Visibility = ( position != Count - 1 ) ? ViewStates.Visible : ViewStates.Gone;
            cardCommentEditIcon.Visibility = comment.CanEdit ? ViewStates.Visible : ViewStates.Gone;
            // The comment id goes into a keyed tag because the row's plain Tag holds the view
            // holder.
            cardCommentEditIcon.SetTag( Resource.Id.cardCommentEditIcon, comment.Comment.Id );
            cardCommentAvatar.SetImageDrawable( new BitmapDrawable( BitmapUtility.DecodeSampledBitmapFromResource( _activity.Resources, Resource.Drawable.reply, width, height ) ) );
            // The listener is cleared in the other case so a recycled icon does not keep the
            // handler of an earlier editable comment.
            if ( enableClickListeners && comment.CanEdit )
            {
                cardCommentEditIcon.SetOnClickListener( cardCommentsFragment );
            }
            else
            {
                cardCommentEditIcon.SetOnClickListener( null );
            }

            // Loads the poster's avatar from the URL built for the current user context, with
            // defaultAvatar as the placeholder; the last argument is the cache duration in
            // milliseconds, 48 hours.
            UrlImageViewHelper.SetUrlDrawable( cardCommentAvatar, ImageUrlUtility.AsAvatarUrl( comment.Comment.PostedById, new ActionContext( JalvaLixApp.UserContext ) ), defaultAvatar, 172800000L );

            return row;
        }

        public void UnregisterClickListeners()
        {
            log.Debug( "Unregistering click listeners." );
            enableClickListeners = false;
            NotifyDataSetChanged();
        }

        public void RegisterClickListeners()
        {
            log.Debug( "Registering click listeners." );
            enableClickListeners = true;
            NotifyDataSetChanged();
        }
    }
}
