using Android.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using LaneOrientation = JalvaLix.Core.Domain.Orientation;

namespace JalvaLix.Droid.Views
{
	public sealed partial class BoardView
	{
		/// <summary>
		/// Adds an open lane to the board and returns it; the caller places it with layout rules.
		/// </summary>
		private ViewGroup AddLaneView<T>(Activity activity, T viewModel) where T : LaneViewModelBase<T>
		{
			var laneView = CreateLaneView(activity, viewModel);
			AddView(laneView);
			return laneView;
		}

		/// <summary>
		/// Builds the lane's header, then its card body when it has no child lanes (as Measure
		/// does), otherwise its child lanes side by side, or stacked for a horizontal lane. Every
		/// lane, header and body is registered under its lane Id.
		/// </summary>
		private LaneView<T> CreateLaneView<T>(Activity activity, T viewModel) where T : LaneViewModelBase<T>
		{
			var laneView = new LaneView<T>(activity, viewModel);

			var header = new LaneHeaderView<T>(activity, viewModel);
			ViewUtility.AddRelativeLayoutRule(header, LayoutRules.AlignParentTop);
			laneView.AddView(header);
			ViewUtility.AddEventHandlers(header);
			_laneHeaders.Add(viewModel.LaneId, header);

			if (viewModel.IsLeaf || viewModel.ChildLaneViewModels.Count == 0)
			{
				var body = new LaneBodyView<T>(activity, viewModel, _viewModel);
				ViewUtility.AddRelativeLayoutRule(body, LayoutRules.Below, header.Id);
				laneView.AddView(body);
				ViewUtility.AddEventHandlers(body);
				body.AddCards();
				_laneBodies.Add(viewModel.LaneId, body);
			}
			else
			{
				var stacked = viewModel.Lane.Orientation == LaneOrientation.Horizontal;
				View previous = header;
				foreach (ILaneViewModel child in viewModel.ChildLaneViewModels)
				{
					var childView = CreateLaneView(activity, (T)child);
					if (stacked || previous == header)
					{
						ViewUtility.AddRelativeLayoutRule(childView, LayoutRules.Below, previous.Id);
					}
					else
					{
						ViewUtility.AddRelativeLayoutRule(childView, LayoutRules.AlignTop, previous.Id);
						ViewUtility.AddRelativeLayoutRule(childView, LayoutRules.RightOf, previous.Id);
					}
					laneView.AddView(childView);
					previous = childView;
				}
			}

			_lanes.Add(viewModel.LaneId, laneView);
			return laneView;
		}
	}
}
