/*
 * Indeterminate spinner with the count circle's size (32 DIPs square) and the same 10-DIP top and
 * bottom margins. It starts hidden.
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
	public sealed class CollapsedLaneActivityIndicatorView<T> : ProgressBar where T : LaneViewModelBase<T>
	{
		public CollapsedLaneActivityIndicatorView (Activity activity) : base (activity)
		{
			Id = ViewIdGenerator.Next ();
			var layout = new LinearLayout.LayoutParams( ViewUtility.ConvertToDIPs(this, BoardConstants.CollapsedLaneActivityIndicatorSize), ViewUtility.ConvertToDIPs(this, BoardConstants.CollapsedLaneActivityIndicatorSize) );			
			layout.SetMargins( 0, ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageTopMargin), 0, ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageBottomMargin) ); 
			layout.Gravity = GravityFlags.Center;
			LayoutParameters = layout;
			Indeterminate = true;
			// Hidden at first, so only the count shows until CollapsedArchiveLaneBody gets a Start
			// message.
			Visibility = ViewStates.Gone;
		}	
	}		
}
