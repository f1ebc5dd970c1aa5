/*
 * Builds one horizontal lane header row from a lane view model and keeps its look in step with it.
 * The constructor adds children left to right: an optional collapse control, an optional
 * drill-through indicator, the title, an optional drop indicator and an optional WIP badge, each
 * picked by a flag on the view model. SetWip tints the row by lane depth and shows or hides the
 * badge. Update reapplies that and also refreshes the badge's own colors and text.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Droid.Views
{
	public sealed class LaneHeaderBarView<T> : LinearLayout where T : LaneViewModelBase<T>
	{
		/// <summary>
		/// Assigned only when HasWip is true during construction; otherwise it stays null and later
		/// updates cannot add a badge, so each use checks for null.
		/// </summary>
		readonly LaneHeaderWipTextView<T> _laneHeaderwipTextView;

		public LaneHeaderBarView (Activity activity, T viewModel)
			: base (activity)
		{
			Id = ViewIdGenerator.Next ();
			LayoutParameters = new LinearLayout.LayoutParams (Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
			WeightSum = 1f;
			Orientation = Android.Widget.Orientation.Horizontal;

			var spacing = ViewUtility.ConvertToDIPs(this, JalvaLix.Core.BoardMeasures.LaneSpacing);
			SetPadding(spacing, spacing, spacing, spacing);

			// The order of AddView calls is the on-screen order in the horizontal row; the title's
			// weight of 1 makes it take whatever width the other children leave.
			if (viewModel.Collapsable)
			{
				AddView(new CollapsableLaneImageContainerView<T>(activity, viewModel));
			}

			if (viewModel.ShowDrillthroughDoneLaneIndicator)
			{
				AddView (new LaneHeaderDrillThroughDoneLaneIndicatorView (activity));
			}

			AddView(new LaneHeaderTitleTextView<T>(activity, viewModel));

			if (viewModel.ShowDropLaneIndicator)
			{
				AddView (new LaneHeaderDropLaneIndicatorView (activity));
			}

			if (viewModel.HasWip)
			{
				_laneHeaderwipTextView = new LaneHeaderWipTextView<T> (activity, viewModel);
				AddView (_laneHeaderwipTextView);
			}

			SetWip(viewModel);
		}

		public void SetWip(T viewModel)
		{
			Android.Graphics.Color color;

			// Depths 0 to 3 each get their own color; any other value, negative ones included,
			// falls to the deep-depth color.
			switch (viewModel.Depth)
			{
				case 0:
					color = ColorUtility.GetColor(Context, JalvaLix.Droid.Resource.Color.BoardPerspectiveBarZeroDepthColor);
					break;

				case 1:
					color = ColorUtility.GetColor(Context, JalvaLix.Droid.Resource.Color.BoardPerspectiveBarOneDepthColor);
					break;

				case 2:
					color = ColorUtility.GetColor(Context, JalvaLix.Droid.Resource.Color.BoardPerspectiveBarTwoDepthColor);
					break;

				case 3:
					color = ColorUtility.GetColor(Context, JalvaLix.Droid.Resource.Color.BoardPerspectiveBarThreeDepthColor);
					break;

				default:
					color = ColorUtility.GetColor(Context, JalvaLix.Droid.Resource.Color.BoardPerspectiveBarDeepDepthColor);
					break;
			}

			SetBackgroundColor(color);

			if (_laneHeaderwipTextView != null)
			{
				_laneHeaderwipTextView.Visibility = viewModel.HasWip ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public void Update(T viewModel)
		{
			SetWip(viewModel);

			if (_laneHeaderwipTextView != null)
			{
				_laneHeaderwipTextView.SetWip(viewModel);
			}
		}
	}
}
