/*
 * Fold icon, 20 by 20 in DIPs. It shows the unfolded image for an open lane and the folded image
 * otherwise. The image is chosen once, so a change to IsOpen needs a new view.
 */
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.App;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Droid.Views
{
	public sealed class CollapsableLaneImageView<T> : ImageView where T : LaneViewModelBase<T>
	{
		public CollapsableLaneImageView (Activity activity, T viewModel) : base (activity)
		{
			Id = ViewIdGenerator.Next ();
			// Uses LinearLayout parameters because the parent container is a LinearLayout.
			LayoutParameters = new LinearLayout.LayoutParams( ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageSize), ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageSize) );
			SetImageResource ( viewModel.IsOpen ? Resource.Drawable.icon_unfolded : Resource.Drawable.icon_folded ); 
		}
	}	
}
