/*
 * Binds a list of attachment view models to rows that show an attachment's description, file name,
 * modification time and modifier, plus a type icon and an optional edit icon. UpdateDataSet swaps
 * in a new list and a save permission flag, and NotifyDataSetChanged makes the list view call
 * GetView again for the visible rows. GetView reuses recycled rows through a view holder stored in
 * the row's Tag, then chooses click handling per item from the shared enableClickListeners flag
 * and the item's CanSave and CanOpen. RegisterClickListeners and UnregisterClickListeners flip
 * that flag and rebind the rows, so handlers are attached or removed without replacing the data.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.Converters;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters.ViewHolders;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using System;
using System.Collections.Generic;

namespace JalvaLix.Droid.Adapters
{

    public class CardAttachmentsAdapter : BaseAdapter<AttachmentViewModel>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CardAttachmentsAdapter));

        /// <summary>
        /// Starts empty, so Count is 0 until the first UpdateDataSet, and is then the caller's own
        /// list object, not a copy.
        /// </summary>
        private List<AttachmentViewModel> _attachments;
        private readonly Activity _activity;
        private readonly CardAttachmentsFragment _cardAttachmentsFragment;
        private bool enableClickListeners;

        /// <summary>
        /// Read only in GetView, so a change takes effect when rows are rebound after
        /// NotifyDataSetChanged.
        /// </summary>
        private bool _hasPermissionToSaveAttachments;

        public CardAttachmentsAdapter( Activity activity, CardAttachmentsFragment fragment )
        {
            _activity = activity;
            _cardAttachmentsFragment = fragment;

            _attachments = new List<AttachmentViewModel>();

            enableClickListeners = true;
        }

        public override int Count
        {
            get
            {
                return _attachments.Count;
            }
        }

        public override AttachmentViewModel this[ int position ]
        {
            get
            {
                return _attachments[ position ];
            }
        }

        /// <summary>
        /// A null list is ignored and leaves both the current rows and the old permission flag in
        /// place.
        /// </summary>
        public void UpdateDataSet( List<AttachmentViewModel> attachments, bool hasPermissionToSaveAttachments )
        {
            if ( attachments == null )
            {
                return;
            }

            log.Debug( "UpdateDataSet called. Previous attachments count = {0}, incoming attachments count = {1}, hasPermissionToSaveAttachments = {2}.", _attachments.Count, attachments.Count, hasPermissionToSaveAttachments );

            _attachments = attachments;
            _hasPermissionToSaveAttachments = hasPermissionToSaveAttachments;
            NotifyDataSetChanged();

            log.Debug( "UpdateDataSet completed." );
        }

        public override Java.Lang.Object GetItem( int position )
        {
            return _attachments[ position ].ToJavaObject();
        }

        /// <summary>
        /// The id is the position, so ids are not stable across UpdateDataSet calls.
        /// </summary>
        public override long GetItemId( int position )
        {
            return position;
        }

        public override View GetView( int position, View convertView, ViewGroup parent )
        {
            // Converts 51 dip to pixels for the current screen density, for example 102 px at
            // density 2.0; the value sizes the decoded icon bitmap.
            int height = ( int )TypedValue.ApplyDimension( ComplexUnitType.Dip, 51, _activity.Resources.DisplayMetrics );
            int width = ( int )TypedValue.ApplyDimension( ComplexUnitType.Dip, 51, _activity.Resources.DisplayMetrics );

            var item = _attachments[ position ];

            if ( item == null || item.Attachment == null )
            {
                return null;
            }

            View row = convertView;
            TextView nameText;
            TextView fileNameText;
            TextView userNameText;
            TextView datetimeText;
            ImageView editIcon;
            ImageView imageView;
            // A fresh row is inflated and its child views looked up once and cached in the holder;
            // a recycled row is assumed to come from this same layout with a
            // CardAttachmentViewHolder in its Tag.
            if ( convertView == null )
            {
                row = _activity.LayoutInflater.Inflate( Resource.Layout.ListRowCardAttachment, parent, false );
                nameText = row.FindViewById<TextView>( Resource.Id.cardAttachmentText );
                fileNameText = row.FindViewById<TextView>( Resource.Id.cardAttachmentCardId );
                datetimeText = row.FindViewById<TextView>( Resource.Id.cardCommentTime );
                userNameText = row.FindViewById<TextView>( Resource.Id.cardCommentName );
                editIcon = row.FindViewById<ImageView>( Resource.Id.cardAttachmentEditIcon );
                imageView = row.FindViewById<ImageView>( Resource.Id.imageView );
                var holder = new CardAttachmentViewHolder
                {
                    AttachmentText = nameText,
                    FileNameText = fileNameText,
                    UserNameText = userNameText,
                    DatetimeText = datetimeText,
                    EditIcon = editIcon,
                    Icon = imageView
                };
                row.Tag = holder;
            }
            else
            {
                var holder = ( CardAttachmentViewHolder )convertView.Tag;
                nameText = holder.AttachmentText;
                fileNameText = holder.FileNameText;
                userNameText = holder.UserNameText;
                datetimeText = holder.DatetimeText;
                editIcon = holder.EditIcon;
                imageView = holder.Icon;
            }

            row.LongClickable = false;

            nameText.Text = item.Attachment.Description;
            fileNameText.Text = item.Attachment.FileName;
            // The id goes into a keyed tag because the plain Tag already holds the view holder.
            row.SetTag( Resource.Id.cardAttachmentCardId, item.Attachment.Id );
            datetimeText.Text = item.Attachment.LastModified;
            userNameText.Text = AttachmentConverter.ModifiedBy( item );

            // The edit icon shows only when the user may save attachments and the item itself can
            // be saved.
            editIcon.Visibility = ( _hasPermissionToSaveAttachments && item.CanSave ) ? ViewStates.Visible : ViewStates.Gone;
            editIcon.SetTag( Resource.Id.cardAttachmentEditIcon, item.Attachment.Id );

            // Image file names get one icon and every other file a generic icon, each decoded to
            // the 51 dip size worked out above.
            int resourceId = FileUtility.IsImageFileName( item.Attachment.FileName ) ? Resource.Drawable.image : Resource.Drawable.image_generic;
            imageView.SetImageDrawable( new BitmapDrawable( BitmapUtility.DecodeSampledBitmapFromResource( _activity.Resources, resourceId, width, height ) ) );

            _cardAttachmentsFragment.RegisterForContextMenu( editIcon );

            // Savable items make both the row and the edit icon clickable, items that can only be
            // opened make just the row clickable, and all others clear both listeners, which
            // matters because a recycled row may still carry listeners from its previous item.
            if ( enableClickListeners && item.CanSave )
            {
                row.SetOnClickListener( _cardAttachmentsFragment );
                editIcon.SetOnClickListener( _cardAttachmentsFragment );

                // Posted to run after layout, because GetHitRect gives useful bounds only once the
                // icon has been laid out.
                row.Post( new Java.Lang.Runnable( () =>
                {
                    var rect = new Rect();
                    editIcon.GetHitRect( rect );
                    // Widens the hit area on every side; if the icon's hit rect starts at left 300
                    // and this value is 30, touches from left 270 reach the icon.
                    var extraTouchableArea = ViewUtility.ConvertToDIPs( editIcon, 15 );
                    rect.Top -= extraTouchableArea;
                    rect.Left -= extraTouchableArea;
                    rect.Bottom += extraTouchableArea;
                    rect.Right += extraTouchableArea;

                    // The touch delegate is set here and cleared in the other branches, so a
                    // recycled row does not keep a delegate from an earlier item.
                    row.TouchDelegate = new TouchDelegate( rect, editIcon );
                } ) );
            }
            else if ( enableClickListeners && item.CanOpen )
            {
                row.SetOnClickListener( _cardAttachmentsFragment );
                editIcon.SetOnClickListener( null );
                row.TouchDelegate = null;
            }
            else
            {
                row.SetOnClickListener( null );
                editIcon.SetOnClickListener( null );
                row.TouchDelegate = null;
            } 
            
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
