/*
 * Drives a login screen. It builds a LoginViewModel from the hostname in the launching intent,
 * fills the views with the model's label texts, and copies email and password into the model as
 * the user types. Handlers and the message subscription are attached in OnResume and detached in
 * OnPause, so they are live only while the screen is in front. Pressing login runs the model's
 * Login in the background. HandleLoginStatus receives the model's Status on resume or from a
 * LoginMessage, and turns it into a progress display, an error message, or navigation to the start
 * page.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Activities
{
	[Activity(Theme="@style/Theme.PageIndicatorDefaults", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class LoginActivity : LoginBaseActivity,
		View.IOnTouchListener
	{
		private static readonly ILog _log = LogManager.GetLogger ( typeof ( LoginActivity ) );

		/// <summary>
		/// Masked password input. Comparing the field's InputType with this constant is how OnTouch
		/// and HandlePasswordFocusChange tell which mode the field is in.
		/// </summary>
		private const InputTypes PASSWORD_TYPE = InputTypes.ClassText | InputTypes.TextVariationPassword;
		/// <summary>
		/// Input type that shows the password characters; it is swapped with PASSWORD_TYPE to
		/// toggle visibility.
		/// </summary>
		private const InputTypes NORMAL_TYPE = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword;

		private LoginViewModel _viewModel;
		private EditText _emailAddressEditText;
		private EditText _passwordEditText;
		private Button _loginButton;
		private ProgressBar _progressBar;
		private TextView _organizationsUrlLabelTextView;
		private TextView _organizationsUrlTextView;
		private TextView _emailAddressTextView;
		private TextView _passwordTextView;
		private TextView _offlineIndicatorTextView;
		private TextView _contactSupportTextView;
		private TextView _loginMessageTextView;
		private LinearLayout _loginEmailAddressLayout;
		private LinearLayout _loginPasswordLayout;
		/// <summary>
		/// Pixel amount, from 4 dip, subtracted from the toggle icon's intrinsic width and height
		/// so it draws smaller.
		/// </summary>
		private int _resizeValue;
		/// <summary>
		/// Pixel gap, from 5 dip, between the password text and its toggle icon.
		/// </summary>
		private int _drawablePadding;

		/// <summary>
		/// Toggles password masking when a touch is released in the area right of the field's Right
		/// minus TotalPaddingRight, where the right compound drawable sits. It swaps the input type
		/// and the icon, then moves the cursor to the end of the text.
		/// </summary>
		public bool OnTouch ( View v, MotionEvent e )
		{
			if ( e.Action == MotionEventActions.Up )
			{
				if ( e.GetX ( ) >= _passwordEditText.Right - _passwordEditText.TotalPaddingRight )
				{
					// True while the field is masked. In that case the field switches to
					// NORMAL_TYPE with the hidden-opaque icon; otherwise it returns to
					// PASSWORD_TYPE with the visible-opaque icon.
					bool showingPassword = _passwordEditText.InputType == PASSWORD_TYPE;
					Drawable drawableSelect = showingPassword
						? ContextCompat.GetDrawable ( this, Resource.Drawable.ic_action_password_hidden_opaque )
						: ContextCompat.GetDrawable ( this, Resource.Drawable.ic_action_password_visible_opaque );

					// SetCompoundDrawables draws using Bounds as given, so they must be set. For
					// example, a 48 px icon with _resizeValue 12 is drawn at 36 by 36.
					drawableSelect.Bounds = new Rect ( 0, 0, drawableSelect.IntrinsicWidth - _resizeValue,
						drawableSelect.IntrinsicHeight - _resizeValue );

					_passwordEditText.SetCompoundDrawables ( null, null, drawableSelect, null );
					_passwordEditText.InputType = showingPassword ? NORMAL_TYPE : PASSWORD_TYPE;
					_passwordEditText.SetSelection ( _passwordEditText.Text.Length );
				}
			}
			// Returning false leaves the event unconsumed, so the EditText still handles the touch
			// itself.
			return false;
		}

		/// <summary>
		/// Does one-time setup: builds the view model, measures icon sizes, looks up the views and
		/// fills the static texts. Event handlers are attached later, in OnResume.
		/// </summary>
		protected override void OnCreate ( Bundle savedInstanceState )
		{
			base.OnCreate ( savedInstanceState );

			// Called before SetContentView so the layout inflates with the login theme.
			SetTheme ( Resource.Style.login_theme );
			SetContentView ( Resource.Layout.activity_login );

			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			// The up button is handled in OnOptionsItemSelected, which closes this activity.
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetHomeButtonEnabled (true);
			SupportActionBar.Title = string.Empty;	

			string hostname = Intent.GetStringExtra ( Intents.Hostname );
			_viewModel = new LoginViewModel ( hostname );

			_resizeValue = ViewUtility.ConvertToDIPs ( this, 4 );
			_drawablePadding = ViewUtility.ConvertToDIPs ( this, 5 );

			_organizationsUrlLabelTextView = FindViewById<TextView> ( Resource.Id.login_organizations_url_label );
			_organizationsUrlTextView = FindViewById<TextView> ( Resource.Id.login_organizations_url );
			_loginEmailAddressLayout = FindViewById<LinearLayout> ( Resource.Id.login_email_layout );
			_emailAddressTextView = FindViewById<TextView> ( Resource.Id.login_email_label );
			_emailAddressEditText = FindViewById<EditText> ( Resource.Id.login_email_input );
			_loginPasswordLayout = FindViewById<LinearLayout> ( Resource.Id.login_password_layout );
			_passwordTextView = FindViewById<TextView> ( Resource.Id.password_label );
			_passwordEditText = FindViewById<EditText> ( Resource.Id.password_input );
			_loginButton = FindViewById<Button> ( Resource.Id.login_button );
			_progressBar = FindViewById<ProgressBar> ( Resource.Id.login_progress );
			_offlineIndicatorTextView = FindViewById<TextView> ( Resource.Id.offline_indicator );
			_contactSupportTextView = FindViewById<TextView> ( Resource.Id.contact_support_link );
			_loginMessageTextView = FindViewById<TextView> ( Resource.Id.login_message );

			_loginMessageTextView.SetCompoundDrawableTint ( Resource.Color.jalvalix_status_red );

			_organizationsUrlLabelTextView.Text = _viewModel.OrganizationsUrlLabelText;
			_organizationsUrlTextView.Text = _viewModel.OrganizationsUrlText;
			_emailAddressTextView.Text = _viewModel.EmailAddressLabelText;
			_passwordTextView.Text = _viewModel.PasswordLabelText;
			_loginButton.Text = _viewModel.LoginButtonText;

			// The whole contact-support text becomes a URLSpan that uses the same text as its URL.
			// ExclusiveExclusive keeps the span from spreading over text inserted at either end.
			var support = new Android.Text.SpannableStringBuilder ( _viewModel.ContactSupportText );
			var contactLink = new URLSpan ( _viewModel.ContactSupportText );
			support.SetSpan ( contactLink, 0, _viewModel.ContactSupportText.Length, Android.Text.SpanTypes.ExclusiveExclusive );
			_contactSupportTextView.TextFormatted = support;
		}

		/// <summary>
		/// Saves only the hostname; OnRestoreInstanceState rebuilds the view model from it.
		/// </summary>
		protected override void OnSaveInstanceState ( Bundle outState )
		{
			outState.PutString ( Intents.Hostname, _viewModel.Hostname );
			base.OnSaveInstanceState ( outState );
		}

		/// <summary>
		/// Replaces the model created in OnCreate with one for the saved hostname. It then copies
		/// in the field texts the framework has just restored, because OnTextChanged is not
		/// attached until OnResume.
		/// </summary>
		protected override void OnRestoreInstanceState ( Bundle savedInstanceState )
		{
			base.OnRestoreInstanceState ( savedInstanceState );
			_log.Debug ( "Restoring Instance State" );

			string hostname = savedInstanceState.GetString ( Intents.Hostname );

			Throw.IfNullOrEmpty ( ( )=> hostname );

			_viewModel = new LoginViewModel ( hostname );

			_viewModel.EmailAddress = _emailAddressEditText.Text;
			_viewModel.Password = _passwordEditText.Text;
		}

		/// <summary>
		/// Uses async void because the lifecycle override cannot return Task. HandleLoginStatus
		/// runs last, after all handlers are attached, so a status already held by the model is
		/// shown when the screen returns.
		/// </summary>
		protected async override void OnResume()
		{
			base.OnResume();
			// Tints the spinner gray by multiplying its drawable; OnPause clears the filter again.
			_progressBar.IndeterminateDrawable.SetColorFilter(ColorUtility.GetColor(this, Resource.Color.gray), PorterDuff.Mode.Multiply);
			// Sets the initial state, since OnPropertyChanged only reacts to later changes.
			_loginButton.Enabled = _viewModel.LoginButtonEnabled;

			_viewModel.PropertyChanged += OnPropertyChanged;
			_emailAddressEditText.TextChanged += OnTextChanged;
			_passwordEditText.TextChanged += OnTextChanged;
			_loginButton.Click += LoginClick;
			_contactSupportTextView.Click += ContactSupportClicked;
			_passwordEditText.FocusChange += HandlePasswordFocusChange;
			_passwordEditText.SetOnTouchListener ( this );

			//connectivity 
			_offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			// The support link works only with a connection. HandleConnectionChanged keeps the
			// link and the offline banner current after this.
			_contactSupportTextView.Enabled = _reachabilityManager.HasConnection;
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;

			//messages
			_messageService.Subscribe<LoginMessage> ( this, LoginComplete );

			TrackingHelper.Track ( TrackingEvents.LoginPage, JalvaLixApp.UserContext );
			// OnTextChanged is already attached, so this assignment fires it and copies both
			// fields back into the model.
			_emailAddressEditText.Text = _viewModel.EmailAddress;
			await HandleLoginStatus ( _viewModel.Status );
		}

		/// <summary>
		/// Undoes OnResume's subscriptions so these handlers do not touch the views while the
		/// screen is paused.
		/// </summary>
		protected override void OnPause ( )
		{
			_progressBar.IndeterminateDrawable.ClearColorFilter ( );
			base.OnPause ( );
			_loginButton.Click -= LoginClick;
			_emailAddressEditText.TextChanged -= OnTextChanged;
			_passwordEditText.TextChanged -= OnTextChanged;
			_contactSupportTextView.Click -= ContactSupportClicked;
			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
			_passwordEditText.FocusChange -= HandlePasswordFocusChange;
			_viewModel.PropertyChanged -= OnPropertyChanged;
			_messageService.Unsubscribe ( this );
		}

		public override bool OnOptionsItemSelected ( IMenuItem item )
		{
			switch (item.ItemId)
			{
				// The toolbar's up arrow hides the keyboard and closes this activity.
				case Android.Resource.Id.Home:
					KeyboardUtility.HideKeyboard(Window.DecorView);
					Finish();
					return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Both fields are copied on every change to either one, so the model holds the current
		/// pair. Any resulting LoginButtonEnabled notification is applied in OnPropertyChanged.
		/// </summary>
		private void OnTextChanged ( object sender, Android.Text.TextChangedEventArgs e )
		{
			_viewModel.EmailAddress = _emailAddressEditText.Text;
			_viewModel.Password = _passwordEditText.Text;
		}

		/// <summary>
		/// Shows the toggle icon only while the password field has focus; on losing focus, a null
		/// drawable removes it. This matches OnTouch: masked input shows the visible-opaque icon,
		/// unmasked input the hidden-opaque one.
		/// </summary>
		private void HandlePasswordFocusChange ( object sender, View.FocusChangeEventArgs e )
		{
			bool showingPassword = _passwordEditText.InputType == PASSWORD_TYPE;

			Drawable drawableSelect = e.HasFocus
				? showingPassword
					? ContextCompat.GetDrawable ( this, Resource.Drawable.ic_action_password_visible_opaque )
					: ContextCompat.GetDrawable ( this, Resource.Drawable.ic_action_password_hidden_opaque )
				: null;

			if ( drawableSelect != null )
			{
				drawableSelect.Bounds = new Rect ( 0, 0, drawableSelect.IntrinsicWidth - _resizeValue,
					drawableSelect.IntrinsicHeight - _resizeValue );
			}

			_passwordEditText.SetCompoundDrawables ( null, null, drawableSelect, null );
			_passwordEditText.CompoundDrawablePadding = _drawablePadding;
		}

		private void OnPropertyChanged ( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			// Only LoginButtonEnabled is mirrored; other property names are ignored.
			if (e.PropertyName == "LoginButtonEnabled")
			{
				_loginButton.Enabled = _viewModel.LoginButtonEnabled;
			}
		}

		/// <summary>
		/// Disables the button and shows progress at once, then runs Login through
		/// TaskUtility.RunAsync. Only a failure is handled here: it logs the error, restores the
		/// button and shows the generic login error. Status results are handled in
		/// HandleLoginStatus.
		/// </summary>
		private void LoginClick ( object sender, EventArgs e )
		{
			_loginButton.Enabled = false;
			KeyboardUtility.HideKeyboard(Window.DecorView);
			ToggleProgress ( true );

			TaskUtility.RunAsync ( async ( )=>
			{
				await _viewModel.Login();
			}, exc =>
			{
				_log.Error(exc);
				RunOnUiThread ( ( )=> _loginButton.Enabled = _viewModel.LoginButtonEnabled );
				LoginFailed ( new Android.Text.SpannableString ( Strings.LoginError ) );
			} );
		}

		private void HandleConnectionChanged ( object sender, ConnectionChangedEventArgs e )
		{
			// The view changes are posted with RunOnUiThread rather than made directly in the
			// handler.
			RunOnUiThread ( ( )=>
			{
				_offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
				_contactSupportTextView.Enabled = _reachabilityManager.HasConnection;
			} );
		}

		private void ContactSupportClicked ( object sender, EventArgs e )
		{
			KeyboardUtility.HideKeyboard(Window.DecorView);
			TrackingHelper.Track(TrackingEvents.ContactSupport, JalvaLixApp.UserContext);
			// Opens the model's SupportUrl, not the text of the span built in OnCreate.
			this.OpenUrl(_viewModel.SupportUrl);
		}

		/// <summary>
		/// While progress shows, the NotTouchable window flag blocks all touch input so the fields
		/// cannot change mid-login. Both branches swap the login button and the spinner.
		/// </summary>
		protected override void ToggleProgress ( bool visible )
		{
			if (visible)
			{
				Window.AddFlags ( WindowManagerFlags.NotTouchable );
				_loginButton.Visibility = ViewStates.Gone;
				_progressBar.Visibility = ViewStates.Visible;
			}
			else
			{
				Window.ClearFlags ( WindowManagerFlags.NotTouchable );
				_progressBar.Visibility = ViewStates.Gone;
				_loginButton.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Callback for the LoginMessage subscription made in OnResume.
		/// </summary>
		private async void LoginComplete ( LoginMessage loginMessage )
		{
			await HandleLoginStatus ( loginMessage.Status );
		}

		/// <summary>
		/// Maps a status to the UI. InProgress and None only toggle progress, NotAuthorized and
		/// Error show a message through LoginFailed, and Authorized opens the start page. Any other
		/// value changes nothing.
		/// </summary>
		private async Task HandleLoginStatus ( LoginStatus status )
		{
			switch (status)
			{
				case LoginStatus.InProgress:
					ToggleProgress ( true );
					break;
				case LoginStatus.None:
					ToggleProgress ( false );
					break;
				case LoginStatus.NotAuthorized:
					var unauthorizedMessage = new Android.Text.SpannableStringBuilder(_viewModel.UnauthorizedMessage);
					var boldText = new Android.Text.Style.StyleSpan(TypefaceStyle.Bold);
					// Bolds the highlighted phrase inside the message. For example, "No access to
					// boards" with highlight "boards" gives index 13 and end 19.
					// InclusiveInclusive also bolds text later inserted at either edge.
					var indexOfBoardsText = _viewModel.UnauthorizedMessage.IndexOf(_viewModel.UnauthorizedMessageHighlightedText, StringComparison.InvariantCulture);
					var endIndex = indexOfBoardsText + _viewModel.UnauthorizedMessageHighlightedText.Length;
					unauthorizedMessage.SetSpan(boldText, indexOfBoardsText, endIndex, Android.Text.SpanTypes.InclusiveInclusive);
					LoginFailed(unauthorizedMessage);
					break;
				case LoginStatus.Error:
					LoginFailed ( new Android.Text.SpannableString(_viewModel.ErrorMessage) );
					break;
				case LoginStatus.Authorized:
					await LoginOrganizationFound();
					break;
			}
		}

		private async Task LoginOrganizationFound()
		{
			// Awaits the start page chosen by the model, then navigates there with GoToStartPage.
			var result = await _viewModel.GetStartPage();
			GoToStartPage(result);
		}

		/// <summary>
		/// May be called from LoginClick's background error callback, so all view work is posted to
		/// the UI thread. It shows the message, sets the button from the model, gives both input
		/// rows the login_edittext background, and hides progress.
		/// </summary>
		private void LoginFailed ( Java.Lang.ICharSequence message )
		{
			RunOnUiThread ( ( )=>
			{
				_loginMessageTextView.Visibility = ViewStates.Visible;
				_loginMessageTextView.TextFormatted = message;
				_loginButton.Enabled = _viewModel.LoginButtonEnabled;

				_loginEmailAddressLayout.SetBackgroundResource ( Resource.Drawable.login_edittext );
				_loginPasswordLayout.SetBackgroundResource ( Resource.Drawable.login_edittext );
				ToggleProgress ( false );
			} );
		}

	}
}
