/*
 * Shows the done-lane drop hint as a square image with no margins, vertically centered in its
 * LinearLayout row. Its side length comes from BoardConstants through ViewUtility.ConvertToDIPs.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Views
{
	public sealed class LaneHeaderDropLaneIndicatorView : ImageView
	{
		public LaneHeaderDropLaneIndicatorView (Activity activity)
			: base (activity)
		{
			Id = ViewIdGenerator.Next();
			LayoutParameters = new LinearLayout.LayoutParams (ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDropLaneIndicatorSize)
															, ViewUtility.ConvertToDIPs (this, BoardConstants.LaneHeaderDropLaneIndicatorSize))
			                   {Gravity = GravityFlags.CenterVertical};
			SetImageResource (Resource.Drawable.doneLaneDropHint);
		}
	}
}
