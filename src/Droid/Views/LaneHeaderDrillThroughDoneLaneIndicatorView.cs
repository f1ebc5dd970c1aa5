/*
 * Shows the drill-through done-lane icon as a square image, vertically centered in a LinearLayout
 * row with equal left and right margins. Its size and margin come from BoardConstants and pass
 * through ViewUtility.ConvertToDIPs before use.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Views
{
	public sealed class LaneHeaderDrillThroughDoneLaneIndicatorView : ImageView
	{
		public LaneHeaderDrillThroughDoneLaneIndicatorView (Activity activity)
			: base (activity)
		{
			Id = ViewIdGenerator.Next();
			// The MarginLayoutParams holds the size and margins, and wrapping it in
			// LinearLayout.LayoutParams adds the vertical gravity the row needs.
			LayoutParameters = new LinearLayout.LayoutParams (new MarginLayoutParams (
																	ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDrillthroughDoneLaneIndicatorSize)
																	, ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDrillthroughDoneLaneIndicatorSize))
														{
															LeftMargin = ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDrillthroughDoneLaneIndicatorMargin),
															RightMargin = ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDrillthroughDoneLaneIndicatorMargin)
														}
			) { Gravity = GravityFlags.CenterVertical };
			SetImageResource (Resource.Drawable.drilldonelane);
		}
	}
}
