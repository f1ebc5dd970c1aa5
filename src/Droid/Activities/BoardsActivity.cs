/*
 * Hosts the board list fragment under a toolbar whose custom view switches between a title and a
 * search box. Typed text is published as SearchTextChangedMessage for the list to filter on, and
 * LoadingOverlayMessage toggles a progress wheel. Click, text and message handlers are attached in
 * OnResume and removed in OnPause, so they are live only while the screen is in the foreground.
 * The view fields they use are all found in OnCreate, which runs before OnResume.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Fragments;
using TinyIoC;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// Board list opened from the board screen, with a search bar that filters it. A board tap is
    /// handled by BoardsFragment, which selects the board and finishes this screen.
    /// </summary>
    [Activity(Theme = "@style/Theme.PageIndicatorDefaults", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class BoardsActivity : AppCompatActivity
    {
        /// <summary>
        /// Resolved during field initialization, so the container has to hold an IMessageService
        /// before this activity is constructed.
        /// </summary>
        private readonly IMessageService _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
        private RelativeLayout _progressWheel;
        private TextView _pageTitle;
        private ImageView _searchImageView;
        private ImageView _searchCloseImageView;
        private EditText _searchEditText;
        private InputMethodManager _inputMethodManager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The theme is applied before SetContentView so that the inflated layout uses it.
            SetTheme(Resource.Style.Theme_PageIndicatorDefaults);
            SetContentView(Resource.Layout.BoardsActivityLayout);

            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar));
            SupportActionBar.Title = Strings.BoardsTitle;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Inflated with no parent. It becomes the action bar's custom view below and shows
            // only once SetDisplayShowCustomEnabled is turned on.
            var customView = LayoutInflater.Inflate(Resource.Layout.autocomplete_search_action_bar, null);
            _pageTitle = customView.FindViewById<TextView>(Resource.Id.autocomplete_searchbar_pagetitle);
            _pageTitle.Text = Strings.BoardsTitle;
            customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_icon).Visibility = ViewStates.Gone;
            _searchEditText = customView.FindViewById<EditText>(Resource.Id.autocomplete_searchbar_edittext);
            _searchImageView = customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_magnifier);
            _searchCloseImageView = customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_close);
            SupportActionBar.CustomView = customView;
            SupportActionBar.SetDisplayShowCustomEnabled(true);

            _progressWheel = FindViewById<RelativeLayout>(Resource.Id.progress_wheel);
            _inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);

            var transaction = SupportFragmentManager.BeginTransaction();
            // Each creation of the activity gives the fragment a new BoardsViewModel for the
            // current user, replacing whatever the frame held.
            transaction.Replace(Resource.Id.boards_frame, new BoardsFragment<BoardsViewModel>(new BoardsViewModel(JalvaLixApp.UserContext)));
            transaction.Commit();
        }

        protected override void OnResume()
        {
            base.OnResume();
            TrackingHelper.Track(TrackingEvents.BoardsPage, JalvaLixApp.UserContext);
            // Handlers are added here and removed in OnPause with the same method groups, so each
            // resume and pause pair leaves one subscription of each.
            _searchImageView.Click += SearchIconOnClick;
            _searchCloseImageView.Click += SearchClosed;
            _searchEditText.TextChanged += SearchTextChanged;
            _messageService.Subscribe<LoadingOverlayMessage<LoadingIconState>>(this, LoadingOverlayMessageReceived);
        }

        protected override void OnPause()
        {
            base.OnPause();
            _searchImageView.Click -= SearchIconOnClick;
            _searchCloseImageView.Click -= SearchClosed;
            _searchEditText.TextChanged -= SearchTextChanged;
            // Removes the subscriptions registered with this activity as owner, including the
            // loading overlay one from OnResume.
            _messageService.Unsubscribe(this);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow goes through OnBackPressed, so it records the same tracking
            // event and uses the same fade as the back key.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            TrackingHelper.Track(TrackingEvents.CloseBoardsList, JalvaLixApp.UserContext);
            // OverridePendingTransition right after Finish replaces the default exit animation
            // with a fade.
            Finish();
            OverridePendingTransition(Resource.Animation.activityfadein, Resource.Animation.activityfadeout);
        }

        private void LoadingOverlayMessageReceived(LoadingOverlayMessage<LoadingIconState> message)
        {
            // Messages may arrive off the UI thread, so the visibility change is posted to it.
            // Start shows the wheel, and any other state hides it.
            RunOnUiThread(() => _progressWheel.Visibility = message.Content == LoadingIconState.Start ? ViewStates.Visible : ViewStates.Gone);
        }

        private void SearchIconOnClick(object sender, EventArgs e)
        {
            // Swaps the title and magnifier for the close button and text box, then focuses the
            // box and asks for the keyboard.
            _pageTitle.Visibility = ViewStates.Gone;
            _searchImageView.Visibility = ViewStates.Gone;
            _searchCloseImageView.Visibility = ViewStates.Visible;
            _searchEditText.Visibility = ViewStates.Visible;
            _searchEditText.RequestFocus();
            _inputMethodManager.ShowSoftInput(_searchEditText, ShowFlags.Implicit);
        }

        /// <summary>
        /// Clearing the text publishes an empty search, so the whole list comes back.
        /// </summary>
        private void SearchClosed(object sender, EventArgs e)
        {
            _searchEditText.Text = string.Empty;
            _searchEditText.Visibility = ViewStates.Gone;
            _searchCloseImageView.Visibility = ViewStates.Gone;
            _searchImageView.Visibility = ViewStates.Visible;
            _pageTitle.Visibility = ViewStates.Visible;
            // Uses the text box's window token to close the keyboard opened by SearchIconOnClick.
            _inputMethodManager.HideSoftInputFromWindow(_searchEditText.WindowToken, HideSoftInputFlags.None);
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edit publishes the whole current text, so subscribers always get the full query
            // rather than the changed part.
            if (e.Text != null)
                _messageService.Publish(new SearchTextChangedMessage(this, e.Text.ToString()));
        }
    }
}
