/*
 * Header strip for a single lane. It sizes itself from the lane view model and hosts a header bar
 * that Update keeps current. After AddClick, a tap publishes a collapse toggle for collapsable
 * lanes or a lane-header action for leaf lanes; any other tap does nothing.
 */
using System;
using Android.App;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using TinyIoC;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using RelativeLayoutParams = Android.Widget.RelativeLayout.LayoutParams;

namespace JalvaLix.Droid.Views
{
    public sealed class LaneHeaderView<T> : Android.Widget.RelativeLayout, IBoardClickHandler where T : LaneViewModelBase<T>
	{
		/// <summary>
		/// Read once at construction; Update does not refresh it.
		/// </summary>
		private readonly bool _collapsable;
		private readonly LaneHeaderBarView<T> _headerBarView;

		private T _viewModel;

		private readonly IMessageService _messageService;

		public LaneHeaderView(Activity activity, T viewModel) : base(activity)
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			
			_viewModel = viewModel;
			_collapsable = viewModel.Collapsable;

			Id = ViewIdGenerator.Next();

			// Top-level lanes (depth 0) get the taller header. The width leaves LaneSpacing on
			// both sides: a measured width of 200 with spacing 4 gives 192 before conversion to
			// device pixels.
			var laneViewModelHeaderHeight = viewModel.Depth == 0 ? BoardMeasures.TopLaneHeaderHeight : BoardMeasures.LaneHeaderHeight;
			var laneViewModelHeaderWidth = viewModel.MeasuredSize.Width - (BoardMeasures.LaneSpacing * 2);

			var layout = new RelativeLayoutParams(ViewUtility.ConvertToDIPs(this, laneViewModelHeaderWidth), ViewUtility.ConvertToDIPs(this, laneViewModelHeaderHeight));
			var laneSpacing = ViewUtility.ConvertToDIPs(this, BoardMeasures.LaneSpacing);
			layout.SetMargins(laneSpacing, laneSpacing, laneSpacing, laneSpacing);
			LayoutParameters = layout;
			
			_headerBarView = new LaneHeaderBarView<T>(activity, viewModel);

			AddView(_headerBarView);
		}

		public void Update(T viewModel)
		{
			_viewModel = viewModel;
			_headerBarView.Update(viewModel);
		}

		/// <summary>
		/// Each call attaches another handler, so AddClick must be paired with a single RemoveClick
		/// to keep one publish per tap.
		/// </summary>
		public void AddClick()
		{
			Click += Clicked;
		}

		public void RemoveClick()
		{
			Click -= Clicked;
		}

		private void Clicked(object sender, EventArgs e)
		{
		    if (_collapsable)
		    {
		        _messageService.Publish(new LaneToggleMessage(this, _viewModel.LaneId, true));
		    }
		    else if (_viewModel.IsLeaf)
		    {
		        _messageService.Publish(new LaneActionMessage(this, _viewModel, LaneActionType.LaneHeader, int.MaxValue));
		    }
		}
	}
}
