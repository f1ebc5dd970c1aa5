/*
 * Vertical column shown for a collapsed lane: fold icon, spinner, card count, then the rotated
 * title, on the collapsible background color. The spinner and count fields are protected so that
 * CollapsedArchiveLaneBody can toggle their visibility.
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
	public class CollapsedLaneBody<T> : LinearLayout where T : LaneViewModelBase<T>
	{
		protected CollapsedLaneActivityIndicatorView<T> _activityIndicatorView;
		protected CollapsedLaneCountView<T> _collapsedLaneCountView;
		 
		public CollapsedLaneBody (Activity activity, T viewModel) : base (activity)
		{
			Id = ViewIdGenerator.Next ();
			// -1 is MatchParent, so the body fills the collapsed lane in both directions.
			LayoutParameters = new LinearLayout.LayoutParams( -1, -1 );
			Orientation = Android.Widget.Orientation.Vertical;
			var padding = ViewUtility.ConvertToDIPs( this, BoardMeasures.LaneSpacing );
			SetPadding( padding, padding, padding, padding );
			SetBackgroundColor (ColorUtility.GetColor(activity, Resource.Color.column_collapsible_background));
			SetGravity(GravityFlags.CenterHorizontal);
			_activityIndicatorView = new CollapsedLaneActivityIndicatorView<T>( activity );
			_collapsedLaneCountView = new CollapsedLaneCountView<T>( activity, viewModel );
			// Children stack top to bottom in the order they are added. The spinner and count sit
			// next to each other so one can take the other's place.
			AddView( new CollapsableLaneImageContainerView<T> (activity, viewModel) );
			AddView( _activityIndicatorView );
			AddView( _collapsedLaneCountView );
			AddView( new CollapsedLaneTitleView<T> (activity, viewModel) );
		}	
		
		/// <summary>
		/// Refreshes only the count. The icon and title keep their values from construction.
		/// </summary>
		public void Update( T viewModel ) 
		{
			_collapsedLaneCountView.Update ( viewModel );
		}
	}
}
