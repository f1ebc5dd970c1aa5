/*
 * Square container that centers the lane's fold icon. Its side is the open header height or the
 * collapsed width, minus four lane spacings, in DIPs.
 */
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.App;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Core;

namespace JalvaLix.Droid.Views
{
	public sealed class CollapsableLaneImageContainerView<T> : LinearLayout where T : LaneViewModelBase<T>
	{
		public CollapsableLaneImageContainerView (Activity activity, T viewModel) : base (activity)
		{
			Id = ViewIdGenerator.Next ();
			var height = viewModel.IsOpen ? BoardMeasures.TopLaneHeaderHeightWithSpacing : BoardMeasures.CollapsedLaneWidthWithSpacing;
			// Leaves room for lane spacing around the icon inside the header or collapsed column.
			height -= BoardMeasures.LaneSpacing * 4;
			LayoutParameters = new LinearLayout.LayoutParams( ViewUtility.ConvertToDIPs(this, height), ViewUtility.ConvertToDIPs(this, height) );
			SetGravity(GravityFlags.Center);			
			AddView( new CollapsableLaneImageView<T> (activity, viewModel) );
		}
	}	
}
