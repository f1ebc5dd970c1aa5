/*
 * Runs the Android screen where the user types a hostname, with HostnameViewModel holding the
 * screen's state and texts. OnCreate looks up the views and fills them from the view model.
 * OnResume attaches the event handlers and re-applies state, and OnPause detaches the same
 * handlers. Continue opens LoginActivity with the hostname. The help link opens
 * EmailReminderActivity with the view model as JSON, and OnActivityResult takes a returned copy
 * back in its place. Reachability events show or hide the offline indicator.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Style;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Utility;
using ServiceStack;
using ServiceStack.Text;
using TinyIoC;
using View = Android.Views.View;
using Android.Support.Design.Widget;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// Turns the Snackbar dismissal callback into a plain Action, so any object can react to a
    /// dismissal without subclassing.
    /// </summary>
    public class SnackBarDismissed : Snackbar.Callback
    {
        private readonly Action _dismissAction;

        public SnackBarDismissed( Action dismissAction )
        {
            _dismissAction = dismissAction;
        }

        /// <summary>
        /// Runs the action for every dismissal, whatever the reason code in evt is. A null action
        /// does nothing.
        /// </summary>
        public override void OnDismissed( Snackbar snackbar, int evt )
        {
            _dismissAction?.Invoke();
        }
    }

    /// <summary>
    /// These configuration changes do not recreate the activity, so the view model and the view
    /// references survive rotation and keyboard changes.
    /// </summary>
    [Activity( ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden, Theme = "@style/Theme.PageIndicatorDefaults" )]
    public class HostnameActivity : AppCompatActivity
    {
        private TextView _organizationTextView;
        private TextView _domainTextView;
        private TextView _organizationLabel;
        private TextView _helpTextView;
        private TextView _offlineIndicatorTextView;
        private EditText _hostnameEditText;
        private Button _continueButton;

        private HostnameViewModel _viewModel;
        private readonly IReachabilityManager _reachabilityManager;

        /// <summary>
        /// The reachability manager is resolved when the activity is constructed, so
        /// IReachabilityManager must already be registered in the TinyIoC container by then.
        /// </summary>
        public HostnameActivity()
        {
            _viewModel = new HostnameViewModel();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        }

        public override bool OnOptionsItemSelected( IMenuItem item )
        {
            switch( item.ItemId )
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected( item );
        }

        /// <summary>
        /// Request code 2 matches the StartActivityForResult call in OnHelpLinkClicked. Any other
        /// code, or a result other than Ok, is ignored.
        /// </summary>
        protected override void OnActivityResult( int requestCode, Result resultCode, Intent data )
        {
            base.OnActivityResult( requestCode, resultCode, data );
            if( ( requestCode == 2 ) && ( resultCode == Result.Ok ) )
            {
                var hostnameViewModelString = data.GetStringExtra( Intents.HostnameViewModel );
                Throw.IfNullOrEmpty( () => hostnameViewModelString );
                // Replaces the whole view model with the returned copy. Android delivers results
                // before OnResume, so OnResume subscribes to this new instance and re-applies
                // placeholder visibility, the button state and the reminder message. The hostname
                // field is not refilled here.
                _viewModel = hostnameViewModelString.FromJson<HostnameViewModel>();
                Throw.IfNull( () => _viewModel );
            }
        }

        protected override void OnCreate( Bundle savedInstanceState )
        {
            base.OnCreate( savedInstanceState );

            SetTheme( Resource.Style.Theme_Hostname );
            SetContentView( Resource.Layout.Hostname );

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>( Resource.Id.toolbar );
            SetSupportActionBar( toolbar );

            // The extra defaults to false. When it is true, the action bar is hidden and up
            // navigation is turned off.
            var hideBackButton = Intent.GetBooleanExtra( Intents.HideBackButton, false );
            if( hideBackButton )
            {
                SupportActionBar.Hide();
            }

            SupportActionBar.SetDisplayHomeAsUpEnabled( !hideBackButton );
            SupportActionBar.SetHomeButtonEnabled( !hideBackButton );
            SupportActionBar.Title = string.Empty;

            _organizationLabel = FindViewById<TextView>( Resource.Id.org_label );
            _organizationLabel.Text = _viewModel.OrganizationLabelText;

            _hostnameEditText = FindViewById<EditText>( Resource.Id.hostname_et );
            _hostnameEditText.Text = _viewModel.Hostname;

            _organizationTextView = FindViewById<TextView>( Resource.Id.org_hint );
            _organizationTextView.Text = _viewModel.HostnamePlaceholderText;
            _organizationTextView.Visibility = _viewModel.HostnamePlaceholderIsVisible ? ViewStates.Visible : ViewStates.Gone;

            _domainTextView = FindViewById<TextView>( Resource.Id.domain_hint );
            _domainTextView.Text = _viewModel.DomainText;

            _continueButton = FindViewById<Button>(Resource.Id.continue_btn);
            _continueButton.Text = _viewModel.ButtonText;

            _helpTextView = FindViewById<TextView>( Resource.Id.help_tv );
            // Joins the help text and the link text with one space. For example, "Forgot?" (length
            // 7) plus "Help" gives a string of length 12, and the span below covers positions 8 to
            // 12, which is only the link text.
            var text = new SpannableStringBuilder(_viewModel.HelpText + " " + _viewModel.HelpLinkText);
            var span = new URLSpan( _viewModel.HelpLinkText );
            text.SetSpan( span, _viewModel.HelpText.Length + 1, text.Length(), SpanTypes.ExclusiveExclusive );
            // One flag, ShouldShowHelpLink, controls both visibility and whether the view is
            // enabled.
            _helpTextView.Visibility = _viewModel.ShouldShowHelpLink ? ViewStates.Visible : ViewStates.Gone;
            _helpTextView.Enabled = _viewModel.ShouldShowHelpLink;

            _helpTextView = FindViewById<TextView>( Resource.Id.help_tv );
            _helpTextView.TextFormatted = text;

            _offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.offline_indicator_textview);
        }

        /// <summary>
        /// Handlers attached here are removed in OnPause, so each one is attached only while the
        /// activity is in the foreground and never twice.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            TrackingHelper.Track( TrackingEvents.Hostname, JalvaLixApp.UserContext );

            _viewModel.PropertyChanged += OnPropertyChanged;
            _hostnameEditText.TextChanged += OnTextChanged;
            _helpTextView.Click += OnHelpLinkClicked;
            _continueButton.Click += OnContinueClicked;
            _organizationTextView.Click += DomainOrOrganzationTapped;
            _domainTextView.Click += DomainOrOrganzationTapped;
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;

            // Syncs the indicator with the current connection, because changes made while paused
            // raised no event here.
            _offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
            _organizationTextView.Visibility = _viewModel.HostnamePlaceholderIsVisible ? ViewStates.Visible : ViewStates.Gone;
            _continueButton.Enabled = _viewModel.ButtonEnabled;

            // Shows a success snackbar when the view model reports that a reminder email was sent,
            // for example after returning from EmailReminderActivity.
            if( _viewModel.EmailReminderSuccess )
            {
                var letterViewModel = new MessageViewModel( _viewModel.SendEmailSuccessText, _viewModel.EmailAddress );
                var txt = letterViewModel.Message.FormatSafely( letterViewModel.FormattedMessage );
                var text = new SpannableStringBuilder( txt );
                if( !string.IsNullOrWhiteSpace( letterViewModel.FormattedMessage ) )
                {
                    var boldStyle = new StyleSpan( Android.Graphics.TypefaceStyle.Bold );
                    var start = txt.IndexOf( letterViewModel.FormattedMessage, StringComparison.CurrentCulture );
                    var end = start + letterViewModel.FormattedMessage.Length;
                    text.SetSpan( boldStyle, start, end, SpanTypes.InclusiveInclusive );
                }

                var rootView = FindViewById( Window.IdAndroidContent );
                var snackBar = Snackbar.Make( rootView, text, Snackbar.LengthLong );

                snackBar.View.SetBackgroundColor( ColorUtility.GetColor( this, Resource.Color.nightfall ) );

                // Calls the view model's DismissSuccessMessage when the snackbar goes away,
                // including when it times out.
                snackBar.SetCallback( new SnackBarDismissed( _viewModel.DismissSuccessMessage ) );
                // Posts the Show call to the root view's queue with a 250 ms delay, so it runs on
                // the UI thread after OnResume returns.
                rootView.PostDelayed( () =>
                {
                    snackBar.Show();
                }, 250);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _viewModel.PropertyChanged -= OnPropertyChanged;
            _hostnameEditText.TextChanged -= OnTextChanged;
            _helpTextView.Click -= OnHelpLinkClicked;
            _continueButton.Click -= OnContinueClicked;
            _organizationTextView.Click -= DomainOrOrganzationTapped;
            _domainTextView.Click -= DomainOrOrganzationTapped;
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
        }

        /// <summary>
        /// The base call restores the EditText's saved text first. That text is then copied into
        /// the view model, because TextChanged is not yet subscribed before OnResume.
        /// </summary>
        protected override void OnRestoreInstanceState( Bundle savedInstanceState )
        {
            base.OnRestoreInstanceState( savedInstanceState );
            _viewModel.Hostname = _hostnameEditText.Text;
        }

        /// <summary>
        /// Property names are matched as string literals, so only ButtonEnabled and
        /// HostnamePlaceholderIsVisible changes reach the views.
        /// </summary>
        private void OnPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if (e.PropertyName == "ButtonEnabled")
            {
                _continueButton.Enabled = _viewModel.ButtonEnabled;
            }

            if (e.PropertyName == "HostnamePlaceholderIsVisible")
            {
                _organizationTextView.Visibility = _viewModel.HostnamePlaceholderIsVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Every edit pushes the full text to the view model, which may then raise ButtonEnabled or
        /// placeholder changes handled above.
        /// </summary>
        private void OnTextChanged( object sender, Android.Text.TextChangedEventArgs e )
        {
            _viewModel.Hostname = _hostnameEditText.Text;
        }

        /// <summary>
        /// Tapping the placeholder or domain text opens the keyboard for the hostname field.
        /// </summary>
        private void DomainOrOrganzationTapped( object sender, EventArgs e )
        {
            KeyboardUtility.ShowKeyboard( _hostnameEditText );
        }

        /// <summary>
        /// The button is disabled first so further taps do nothing while LoginActivity starts.
        /// OnResume re-enables it from ButtonEnabled.
        /// </summary>
        private void OnContinueClicked( object sender, EventArgs e )
        {
            _continueButton.Enabled = false;
            _viewModel.TappedContinue();

            KeyboardUtility.HideKeyboard( _hostnameEditText );
            var login = new Intent( this, typeof( LoginActivity ) );
            login.PutExtra( Intents.Hostname, _viewModel.Hostname );
            StartActivity( login );
        }

        private void OnHelpLinkClicked( object sender, EventArgs e )
        {
            _viewModel.TappedSendReminderEmailHelpLink();

            KeyboardUtility.HideKeyboard( _hostnameEditText );
            var emailReminderIntent = new Intent(this, typeof(EmailReminderActivity));
            // The view model travels as a JSON string. EmailReminderActivity can send back an
            // updated copy under the same key.
            emailReminderIntent.PutExtra(Intents.HostnameViewModel, _viewModel.ToJsonOrEmptyString());
            StartActivityForResult(emailReminderIntent, 2);
        }

        /// <summary>
        /// The UI change is marshalled with RunOnUiThread because the event may be raised off the
        /// UI thread.
        /// </summary>
        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            RunOnUiThread(() =>
            {
                _offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
            });
        }
    }
}
