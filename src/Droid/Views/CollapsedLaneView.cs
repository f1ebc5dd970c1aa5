/*
 * Collapsed lane column with a fixed width and a height taken from the view model, both in DIPs,
 * wrapping a body from AddBody. Update resizes it and refreshes the body's count. While the click
 * handler is attached, tapping publishes a LaneToggleMessage for the lane.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.App;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Core.ApplicationServices;
using TinyIoC;
using JalvaLix.Core.Messages;
using JalvaLix.Core;

namespace JalvaLix.Droid.Views
{
	public class CollapsedLaneView<T> : LinearLayout, IBoardClickHandler where T : LaneViewModelBase<T>
	{
		protected readonly long _laneId;
		protected readonly IMessageService _messageService;
		private CollapsedLaneBody<T> _laneBody;
		
		public CollapsedLaneView (Activity activity, T viewModel) : base (activity)
		{
			_laneId = viewModel.LaneId;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService> ();
			this.Id = ViewIdGenerator.Next ();
			LayoutParameters = new RelativeLayout.LayoutParams( ViewUtility.ConvertToDIPs( this, BoardMeasures.CollapsedLaneWidthWithSpacing ), ViewUtility.ConvertToDIPs( this, viewModel.MeasuredSize.Height ));
			Orientation = Android.Widget.Orientation.Vertical;
			var padding = ViewUtility.ConvertToDIPs( this, BoardMeasures.LaneSpacing );
			SetPadding( padding, padding, padding, padding );
			AddBody(activity, viewModel);
		}
	
		/// <summary>
		/// Called from the constructor. An override that does not call this base leaves _laneBody
		/// null, and Update then throws.
		/// </summary>
		protected virtual void AddBody (Activity activity, T laneViewModel ) 
		{
			_laneBody = new CollapsedLaneBody<T> (activity, laneViewModel);
			AddView (_laneBody);
		}
		 
		public void Update( T viewModel ) 
		{
			// Changes the existing layout parameters in place instead of assigning new ones.
			LayoutParameters.Height = ViewUtility.ConvertToDIPs( this, viewModel.MeasuredSize.Height );
			_laneBody.Update(viewModel);
		}
		
		/// <summary>
		/// Each call adds another handler, so two calls publish twice per tap. Pair each call with
		/// RemoveClick.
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
			// Sends this view, the lane id captured at construction, and false.
			_messageService.Publish (new LaneToggleMessage (this, _laneId, false));
		}	
	}	
}
