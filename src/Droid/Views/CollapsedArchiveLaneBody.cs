/*
 * Collapsed lane body that switches between the spinner and the card count as archive loading
 * messages arrive. Subscribe registers OnArchiveLoading with the message service, and Unsubscribe
 * removes this view again.
 */
using System;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.App;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Core.ApplicationServices;
using TinyIoC;
using JalvaLix.Core;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Views
{
	public sealed class CollapsedArchiveLaneBody<T> : CollapsedLaneBody<T>, IMessageHandler where T : LaneViewModelBase<T>
	{
		private readonly IMessageService _messageService;
		private readonly Activity _activity;
		
		public CollapsedArchiveLaneBody (Activity activity, T viewModel) : base (activity, viewModel)
		{
			_activity = activity;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService> ();
		}	
		
		public void Subscribe() 
		{
			_messageService.Subscribe<ArchiveLoadingMessage<LoadingIconState>> (this, OnArchiveLoading, null); 
		}	
		
		public void Unsubscribe() 
		{
			_messageService.Unsubscribe( this );
		}
		
		void OnArchiveLoading (ArchiveLoadingMessage<LoadingIconState> message)
		{
			// View changes must run on the UI thread, and the message may arrive on another
			// thread.
			_activity.RunOnUiThread( () => {
				// Start shows the spinner and hides the count. Stop does the reverse. Any other
				// value hides both.
				_activityIndicatorView.Visibility = message.Content == LoadingIconState.Start ? ViewStates.Visible : ViewStates.Gone;			
				_collapsedLaneCountView.Visibility = message.Content == LoadingIconState.Stop ? ViewStates.Visible : ViewStates.Gone;
				// Tells the parent that the layout changed, so the new visibility is redrawn.
				ViewUtility.NotifyParentViewInvalidator( this );
			});			
		}		
	}
}
