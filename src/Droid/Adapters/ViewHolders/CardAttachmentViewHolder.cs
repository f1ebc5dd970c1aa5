/*
 * Plain container, derived from Java.Lang.Object, that holds four text views and two image views
 * for one attachment item and has no behavior of its own.
 */
using System;
using Android.Widget;
using Android.Views;

namespace JalvaLix.Droid.Adapters.ViewHolders
{
	public class CardAttachmentViewHolder : Java.Lang.Object
	{
		public CardAttachmentViewHolder(){}
		public TextView AttachmentText { get; set; }
		public TextView FileNameText { get; set; }
		public TextView UserNameText { get; set; }
		public TextView DatetimeText { get; set; }
		public ImageView EditIcon { get; set; }
		public ImageView Icon { get; set; }
	}
}
