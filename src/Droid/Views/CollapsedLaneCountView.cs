/*
 * White, centered card count in a 32-DIP square with 10-DIP top and bottom margins. A loaded lane
 * gets the circle background and its total count. Otherwise the view starts blank.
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
	public sealed class CollapsedLaneCountView<T> : TextView where T : LaneViewModelBase<T>
	{
		public CollapsedLaneCountView (Activity activity, T viewModel) : base (activity)
		{
			Id = ViewIdGenerator.Next ();
			var layout = new LinearLayout.LayoutParams( ViewUtility.ConvertToDIPs(this, BoardConstants.CollapsedLaneCountSize), ViewUtility.ConvertToDIPs(this, BoardConstants.CollapsedLaneCountSize) );			
			layout.SetMargins( 0, ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageTopMargin), 0, ViewUtility.ConvertToDIPs(this, BoardConstants.CollapseableLaneImageBottomMargin) ); 
			LayoutParameters = layout;
			SetTextColor (Color.White);
			TextSize = ViewUtility.ConvertToSPs( this, BoardConstants.CollapsedLaneCountTextSize );
			Gravity = GravityFlags.Center;
			// An unloaded lane gets neither background nor text here. The circle is only ever set
			// in this constructor.
			if (viewModel.IsLoaded) 
			{
				SetBackgroundResource (Resource.Drawable.board_lane_collapse_circle);
				Text = viewModel.TotalCardCount.ToString();		
			}			
		}	
		
		/// <summary>
		/// Sets the text from TotalCardCount but does not add the circle background.
		/// </summary>
		public void Update( T viewModel ) 
		{
			Text = viewModel.TotalCardCount.ToString();
		}		
	}		
}
