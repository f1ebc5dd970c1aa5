/*
 * Hosts the add-card flow and chooses its content fragment from the launching intent. A task-board
 * card gets a fragment built from JSON extras, a lane id gets a fragment built from the board in
 * the shared user context, and otherwise a board picker is shown with a search bar in the action
 * bar. While resumed, the activity listens on the message service. A saved card either finishes it
 * or opens MyCardsActivity, and loading messages toggle a progress overlay that blocks touches.
 * Back and Up both act on the top back-stack fragment first, so a fragment can intercept or delay
 * closing.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using ServiceStack;
using ServiceStack.Text;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// SingleTask plus the handled configuration changes mean rotation or keyboard changes do not
    /// recreate the activity, so fields and the committed fragment stay as they are.
    /// </summary>
    [Activity(Theme = "@style/Theme.PageIndicatorDefaults", LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges =
            ConfigChanges.Orientation | ConfigChanges.ScreenSize |
            ConfigChanges.KeyboardHidden)]
    public class AddCardActivity : AppCompatActivity
    {
        private RelativeLayout _progressWheel;
        /// <summary>
        /// Resolved once in the constructor; subscriptions made in OnResume are keyed by this
        /// instance and removed together in OnPause.
        /// </summary>
        private readonly IMessageService _messageService;
        /// <summary>
        /// Set in OnCreate and read again in CardSaveTypeMessageReceived, where either flag means
        /// the activity finishes instead of navigating to MyCardsActivity.
        /// </summary>
        private bool _isAddTaskCard;
        private bool _isAddBoardCard;

        private ImageView _searchImageView;
        private ImageView _searchCloseImageView;
        private EditText _searchEditText;

        private TextView _pageTitle;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private InputMethodManager _inputMethodManager;

        public AddCardActivity()
        {
            _messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetTheme(Resource.Style.Theme_PageIndicatorDefaults);
                SetContentView(Resource.Layout.add_card_activity);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar);
                SetSupportActionBar(toolbar);
                // The task flag is tested before the lane id in the branch below, so an intent
                // carrying both opens the task-board form.
                _isAddTaskCard = Intent.GetBooleanExtra(Intents.IsAddTask, false);
                var laneId = Intent.GetLongExtra(Intents.LaneId, 0);
                // A missing lane id reads as 0, so only a nonzero id such as 42 selects board-card
                // mode.
                _isAddBoardCard = laneId != 0;
                var title = new SpannableString("Add Card");
                title.SetSpan(new FontSpan(this), 0, title.Length(), SpanTypes.ExclusiveExclusive);

                SupportActionBar.Title = title.ToString();
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);

                var customView = LayoutInflater.Inflate(Resource.Layout.autocomplete_search_action_bar, null);
                _pageTitle = customView.FindViewById<TextView>(Resource.Id.autocomplete_searchbar_pagetitle);
                _pageTitle.Text = title.ToString();

                var icon = customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_icon);
                icon.Visibility = ViewStates.Gone;
                _searchEditText = customView.FindViewById<EditText>(Resource.Id.autocomplete_searchbar_edittext);
                _searchImageView = customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_magnifier);
                _searchCloseImageView = customView.FindViewById<ImageView>(Resource.Id.autocomplete_searchbar_close);
                _searchImageView.Visibility = ViewStates.Visible;

                // The search bar is installed but kept hidden here; only the board-picker branch
                // shows it through ShowSearchBar.
                SupportActionBar.SetDisplayShowCustomEnabled(false);
                SupportActionBar.CustomView = customView;
                _progressWheel = FindViewById<RelativeLayout>(Resource.Id.progress_wheel);
                _inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);


                FragmentManager manager = this.SupportFragmentManager;
                FragmentTransaction ft = manager.BeginTransaction();

                if (_isAddTaskCard)
                {
                    // Each extra is a JSON string deserialized with ServiceStack's FromJson, so
                    // the sender must serialize these same types.
                    var boardLite = Intent.GetStringExtra(Intents.BoardLite).FromJson<BoardLite>();
                    var taskBoard = Intent.GetStringExtra(Intents.TaskBoard).FromJson<TaskBoard>();
                    var lane = Intent.GetStringExtra(Intents.Lane).FromJson<Lane>();
                    var card = Intent.GetStringExtra(Intents.TaskBoardParentCard).FromJson<Card>();
                    ft.Replace(Resource.Id.add_card_frame, new AddCardFragment(boardLite,
                                                                               card,
                                                                               taskBoard, lane));
                }
                else if (_isAddBoardCard)
                {

                    Throw.IfAnyNull(() => JalvaLixApp.UserContext, () => JalvaLixApp.UserContext.Board);
                    var board = JalvaLixApp.UserContext.Board;
                    // The context's board is cleared once read, so it is handed over for this one
                    // launch and a later launch must set it again.
                    JalvaLixApp.UserContext.Board = null;

                    // The lane may sit in the active lanes, the backlog or the archive.
                    // SingleOrDefault returns null when no lane matches and throws when more than
                    // one has the id.
                    var lane = board.Lanes.Union(board.Backlog).Union(board.Archive).SingleOrDefault(l => l.Id == laneId);
                    Throw.IfNull(() => lane);

                    ft.Replace(Resource.Id.add_card_frame, new AddCardFragment(board, lane));
                }
                else
                {
                    // Only the picker mode exposes the search bar, whose text is published to the
                    // boards list as the user types.
                    ShowSearchBar();
                    ft.Replace(Resource.Id.add_card_frame,
                        new BoardsFragment<AddCardBoardsViewModel>(new AddCardBoardsViewModel(JalvaLixApp.UserContext)));

                }

                // Apply changes
                ft.Commit();
                
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so a bad intent still fails the
                // launch rather than leaving a half-built screen.
                log.Error(ex);
                throw;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Handlers are attached here and detached in OnPause, so each resume/pause pair adds
            // and removes exactly one of each.
            _searchImageView.Click += SearchIconOnClick;
            _searchCloseImageView.Click += SearchClosed;
            _searchEditText.TextChanged += SearchTextChanged;
            _messageService.Subscribe<CardSaveMessage>(this, CardSaveTypeMessageReceived);
            // This subscription is posted to the UI thread, so it happens after OnResume returns,
            // unlike the card-save one above.
            RunOnUiThread(() => _messageService.Subscribe<LoadingOverlayMessage<LoadingIconState>>(this, LoadingOverlayMessageReceived));
        }

		protected override void OnPause()
		{
			base.OnPause();
            _searchImageView.Click -= SearchIconOnClick;
            _searchCloseImageView.Click -= SearchClosed;
            _searchEditText.TextChanged -= SearchTextChanged;
			// One call drops both subscriptions made in OnResume.
			_messageService.Unsubscribe(this);
		}

        public void ShowSearchBar()
        {
            if (SupportActionBar != null)
                SupportActionBar.SetDisplayShowCustomEnabled(true);
        }

        public void HideSearchBar()
        {
            if (SupportActionBar != null)
            {
                ShutDownSearchControl();
                SupportActionBar.SetDisplayShowCustomEnabled(false);
            }
        }

        private void CardSaveTypeMessageReceived(CardSaveMessage message)
        {
            // Only Add saves react; any other save type leaves the activity open.
            if (message.CardSaveType == CardSaveType.Add)
            {
                if (_isAddTaskCard || _isAddBoardCard)
                {
                    CloseAll();
                }
                else
                {
                    GoToMyCards();
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Up goes through the same close path as back with no handler, then the base
                // implementation still runs.
                case Android.Resource.Id.Home:
                    CloseActivity();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void LoadingOverlayMessageReceived(LoadingOverlayMessage<LoadingIconState> message)
        {
            // Every state other than Start hides the overlay.
            if (message.Content == LoadingIconState.Start)
                AnimateLoadingIcon();
            else
                StopLoadingIcon();
        }

        private void AnimateLoadingIcon()
        {
            RunOnUiThread(() =>
            {
                // NotTouchable stops all input reaching the window while the wheel is visible;
                // StopLoadingIcon clears it.
                Window.AddFlags(WindowManagerFlags.NotTouchable);
                _progressWheel.Visibility = ViewStates.Visible;
            });
        }

        private void StopLoadingIcon()
        {
            RunOnUiThread(() =>
            {
                Window.ClearFlags(WindowManagerFlags.NotTouchable);
                _progressWheel.Visibility = ViewStates.Gone;
            });
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
            {
                // Back-stack entries are looked up by name used as a fragment tag, so fragments
                // must be added with matching names to be found.
                string fragTag = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1).Name;

                var onBackPressedHandler = SupportFragmentManager.FindFragmentByTag(fragTag) as IOnBackPressedHandler;

                if (onBackPressedHandler != null)
                {
                    var override_action = onBackPressedHandler.OnBackPressed();

                    // A handler returning false has consumed the press; true falls through to the
                    // normal close.
                    if (!override_action)
                        return;
                }
            }
            CloseActivity();
        }

        private void GoToMyCards()
        {
            var intent = new Intent(this, typeof(MyCardsActivity));
            // ClearTask with NewTask empties the current task, so MyCardsActivity becomes its root
            // and back will not return to this flow.
            intent.AddFlags(ActivityFlags.ClearTask);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.PutExtra(Intents.StartNew, true);
            StartActivity(intent);
            CloseAll();
        }

        private void CloseAll()
        {
            FragmentManager fm = this.SupportFragmentManager;
            // At most one entry is popped before Finish, which runs in every case.
            if(fm.BackStackEntryCount > 0)
            {               
                FragmentTransaction ft = fm.BeginTransaction();
                fm.PopBackStack();
                ft.Commit();
            }
            Finish();
        }

        private void CloseActivity()
        {
            KeyboardUtility.HideKeyboard(Window.DecorView);

            var fm = this.SupportFragmentManager;
            // The pop is wrapped so an AddCardFragment can decide when, or whether, to run it, for
            // example after confirming unsaved changes.
            var action = new Action(() =>
            {
                FragmentTransaction ft = fm.BeginTransaction();
                fm.PopBackStack();
                ft.Commit();
            });
            // With entries present the activity stays open and only the top fragment is removed;
            // with none it finishes.
            if (fm.BackStackEntryCount > 0)
            {
                string fragTag = fm.GetBackStackEntryAt(fm.BackStackEntryCount - 1).Name;
                var addCardFragment = fm.FindFragmentByTag(fragTag) as AddCardFragment;
                if (addCardFragment != null)
                {
                    addCardFragment.HandleDirtyOnClose(action);
                }
                else
                {
                    action();
                }
            }
            else
            {
                Finish();
            }
        }

        private void SearchIconOnClick(object sender, EventArgs e)
        {
            _pageTitle.Visibility = ViewStates.Gone;
            _searchCloseImageView.Visibility = ViewStates.Visible;
            _searchEditText.Visibility = ViewStates.Visible;
            _searchEditText.RequestFocus();
            // Focus is requested first so the keyboard opens for the edit text.
            _inputMethodManager.ShowSoftInput(_searchEditText, ShowFlags.Implicit);
            _searchImageView.Visibility = ViewStates.Gone;
        }

        private void SearchClosed(object sender, EventArgs e)
        {
            ShutDownSearchControl();
        }

        private void ShutDownSearchControl()
        {
            _searchEditText.Visibility = ViewStates.Gone;
            // Clearing the text raises TextChanged, so while subscribed an empty search string is
            // published and the list resets.
            _searchEditText.Text = string.Empty;
            _searchCloseImageView.Visibility = ViewStates.Gone;
            _searchImageView.Visibility = ViewStates.Visible;
            _pageTitle.Visibility = ViewStates.Visible;
            // The window token of the now-hidden edit text is still used to dismiss the keyboard.
            _inputMethodManager.HideSoftInputFromWindow(_searchEditText.WindowToken, HideSoftInputFlags.None);
        }

        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change, including deletions down to an empty string, publishes a message with
            // this activity as sender.
            if (e.Text != null)
            {
                _messageService.Publish(
                    new SearchTextChangedMessage(this, e.Text.ToString()));
            }
        }
    }
}
