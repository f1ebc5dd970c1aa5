/*
 * Shows a screen where the user enters an email address and asks for a reminder email, driven by a
 * HostnameViewModel passed in as JSON through the launching intent. OnCreate deserializes the view
 * model, fills the labels from its text properties and subscribes to SendReminderEmailMessage.
 * OnResume and OnPause attach and detach the connectivity, view-model and widget handlers as a
 * matched pair. Typing copies the text into the view model, whose SendEmailButtonEnabled
 * notifications toggle the button. Tapping send shows progress and blocks touches until the reply
 * arrives; success returns the serialized view model as the result, and failure restores the
 * button and shows the error text.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using ServiceStack;
using ServiceStack.Text;
using TinyIoC;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalvaLix.Droid.Activities
{
	/// <summary>
	/// Listing orientation, screen size and keyboard here makes Android deliver these changes to
	/// the running activity instead of recreating it, so the fields and view model survive a
	/// rotation.
	/// </summary>
	[Activity(Theme = "@style/Theme.PageIndicatorDefaults", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
	public class EmailReminderActivity : AppCompatActivity
	{
		static readonly ILog _log = LogManager.GetLogger(typeof(EmailReminderActivity));

		TextView _emailReminderMessageTextView;
		TextView _offlineIndicatorTextView;
		TextView _contactSupportTextView;
		EditText _emailEditText;
		Button _sendEmailButton;
		/// <summary>
		/// Set from the intent in OnCreate and replaced from the saved bundle in
		/// OnRestoreInstanceState; every handler below reads it through this field.
		/// </summary>
		HostnameViewModel _viewModel;
		ProgressBar _progressBar;

		readonly IReachabilityManager _reachabilityManager;
		readonly IMessageService _messageService;

		/// <summary>
		/// Both services are resolved from the TinyIoC container when Android constructs the
		/// activity, so they must already be registered by then.
		/// </summary>
		public EmailReminderActivity()
		{
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				// The toolbar's up arrow closes the screen without calling SetResult; the keyboard
				// is hidden first so it does not stay over the previous screen.
				case global::Android.Resource.Id.Home:
					KeyboardUtility.HideKeyboard(Window.DecorView);
					Finish();

					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			var hostnameViewModelJson = Intent.GetStringExtra(Intents.HostnameViewModel);

			// A missing or empty extra leaves _viewModel null, which the Throw.IfNull check below
			// catches before any view is touched.
			if (!string.IsNullOrEmpty(hostnameViewModelJson))
			{
				_viewModel = hostnameViewModelJson.FromJson<HostnameViewModel>();
			}

			Throw.IfNull(() => _viewModel);
			// Any address carried in the JSON is discarded; the field is refilled from the edit
			// text in OnResume and on each keystroke.
			_viewModel.EmailAddress = string.Empty;

			// The theme is applied after base.OnCreate but before SetContentView so the layout is
			// inflated with it.
			SetTheme(Resource.Style.Theme_LKC_PushcartMode_Unassigned);
			SetContentView(Resource.Layout.EmailReminderLayout);

			var toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			SupportActionBar.Title = string.Empty;

			_emailReminderMessageTextView = FindViewById<TextView>(Resource.Id.EmailReminder_ErrorMessage_TextView);
			_emailReminderMessageTextView.Text = _viewModel.SendEmailErrorText;
			_emailReminderMessageTextView.SetCompoundDrawableTint(Resource.Color.LKC_Red);

			var emailReminderHelpTextView = FindViewById<TextView>(Resource.Id.EmailReminder_HelpMessage_TextView);
			emailReminderHelpTextView.Text = _viewModel.SendEmailHelpText;

			var emailAddressLabelTextView = FindViewById<TextView>(Resource.Id.EmailReminder_EmailLabel_TextView);
			emailAddressLabelTextView.Text = _viewModel.EmailAddressLabelText;

			_emailEditText = FindViewById<EditText>(Resource.Id.EmailReminder_TextEntry_EditText);

			_sendEmailButton = FindViewById<Button>(Resource.Id.EmailReminder_SendEmail_Button);
			_sendEmailButton.Text = _viewModel.SendEmailButtonText;

			_progressBar = FindViewById<ProgressBar>(Resource.Id.EmailReminder_Progress_ProgressBar);
			_offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.EmailReminder_Offline_TextView);
			_contactSupportTextView = FindViewById<TextView>(Resource.Id.EmailReminder_Support_TextView);

			// The span runs from 0 to the text's length, covering the whole support text, and
			// ExclusiveExclusive keeps text inserted at either end outside it.
			var contactSupportText = new Android.Text.SpannableStringBuilder(_viewModel.ContactSupportText);
			var contactSupportUrlSpan = new Android.Text.Style.URLSpan(_viewModel.ContactSupportText);
			contactSupportText.SetSpan(contactSupportUrlSpan, 0, _viewModel.ContactSupportText.Length, Android.Text.SpanTypes.ExclusiveExclusive);
			_contactSupportTextView.TextFormatted = contactSupportText;

			// Subscribed here and removed only in OnDestroy, so a send reply that arrives while
			// the activity is paused is still handled.
			_messageService.Subscribe<SendReminderEmailMessage>(this, HandleSendReminderEmail);
		}

		protected override void OnResume()
		{
			base.OnResume();

			TrackingHelper.Track(TrackingEvents.EmailReminderPage, JalvaLixApp.UserContext);

			// Every handler attached here is detached in OnPause, so the paused activity does not
			// react to connectivity, view-model or widget events.
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;
			_viewModel.PropertyChanged += HandlePropertyChanged;
			_emailEditText.TextChanged += OnTextChanged;
			_sendEmailButton.Click += OnSendEmailClicked;
			_contactSupportTextView.Click += ContactSupportClicked;

			// Connectivity is read directly because ConnectionChanged events raised while paused
			// were not received.
			_offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			_contactSupportTextView.Enabled = _reachabilityManager.HasConnection;

			_sendEmailButton.Enabled = _viewModel.SendEmailButtonEnabled;
			// TextChanged was detached while paused, so the view model is brought back in line
			// with whatever the edit text now holds.
			_viewModel.EmailAddress = _emailEditText.Text;
		}

		protected override void OnPause()
		{
			base.OnPause();

			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
			_viewModel.PropertyChanged -= HandlePropertyChanged;
			_emailEditText.TextChanged -= OnTextChanged;
			_sendEmailButton.Click -= OnSendEmailClicked;
			_contactSupportTextView.Click -= ContactSupportClicked;
		}

		protected override void OnDestroy()
		{
			_messageService.Unsubscribe(this);

			base.OnDestroy();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			// Stored under the same key the launching intent uses, so OnRestoreInstanceState can
			// read it back after the process is recreated.
			outState.PutString(Intents.HostnameViewModel, ObjectSerializer.ToJsonOrEmptyString(_viewModel));

			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			_log.Debug("Restoring Instance State");

			// Restoring replaces the view model built in OnCreate; an empty saved string is
			// rejected before deserializing.
			var hostnameViewModelString = savedInstanceState.GetString(Intents.HostnameViewModel);
            Throw.IfNullOrEmpty(() => hostnameViewModelString);
			_viewModel = hostnameViewModelString.FromJson<HostnameViewModel>();
			Throw.IfNull(() => _viewModel);
		}

		void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
		{
			// The views are changed on the UI thread; the indicator follows the event's value
			// while the support link reads the manager's current state.
			RunOnUiThread(() => {
				_offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
				_contactSupportTextView.Enabled = _reachabilityManager.HasConnection;
			});
		}

		void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only SendEmailButtonEnabled is acted on; every other property change is ignored.
			if (e.PropertyName.Equals(nameof(HostnameViewModel.SendEmailButtonEnabled)))
			{
				_sendEmailButton.Enabled = _viewModel.SendEmailButtonEnabled;
			}
		}

		void OnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			_viewModel.EmailAddress = _emailEditText.Text;
		}

		void OnSendEmailClicked(object sender, EventArgs e)
		{
			KeyboardUtility.HideKeyboard(Window.DecorView);
			// Progress is shown before SendEmail starts so the button is hidden and touches are
			// blocked for the whole request.
			ToggleProgress(true);
			_viewModel.SendEmail();
		}

		/// <summary>
		/// NotTouchable stops the window from receiving touches while a send is in flight; in both
		/// directions the button's enabled state is re-read from the view model.
		/// </summary>
		void ToggleProgress(bool visible)
		{
			if (visible)
			{
				Window.AddFlags(WindowManagerFlags.NotTouchable);
				_sendEmailButton.Visibility = ViewStates.Gone;
				_progressBar.Visibility = ViewStates.Visible;
			}
			else
			{
				Window.ClearFlags(WindowManagerFlags.NotTouchable);
				_progressBar.Visibility = ViewStates.Gone;
				_sendEmailButton.Visibility = ViewStates.Visible;
			}

			_sendEmailButton.Enabled = _viewModel.SendEmailButtonEnabled;
		}

		void HandleSendReminderEmail(SendReminderEmailMessage message)
		{
			// On success the current view model goes back to the caller as JSON under the
			// HostnameViewModel key with Result.Ok, then the screen closes.
			if (message.Success)
			{
				RunOnUiThread(() => {

					var intent = new Android.Content.Intent();
					intent.PutExtra(Intents.HostnameViewModel, ObjectSerializer.ToJsonOrEmptyString(_viewModel));
					SetResult(Result.Ok, intent);

					Finish();
				});
				return;
			}

			HandleSendEmailException();
		}

		/// <summary>
		/// Undoes the sending state on the UI thread and reveals the error message whose text was
		/// set in OnCreate.
		/// </summary>
		void HandleSendEmailException()
		{
			RunOnUiThread(() => {
				ToggleProgress(false);
				_emailReminderMessageTextView.Visibility = ViewStates.Visible;
			});
		}

		void ContactSupportClicked(object sender, EventArgs e)
		{
			// The tap is reported to the view model before the support page is opened from its
			// SupportUrl.
			KeyboardUtility.HideKeyboard(Window.DecorView);
			_viewModel.TappedContactSupport();
			ActivityUtility.OpenUrl(this, _viewModel.SupportUrl);
		}
	}
}
