/*
 * Hosts one card's detail pages in a ViewPager with an icon tab bar. OnCreate reads the card id,
 * board id, caller and deep-link flag from the intent and caches the views. OnResume subscribes to
 * the message service and builds and initializes a fresh view model. A successful
 * CardMasterLoadedMessage then drives AddTabs, which builds the pager's fragments once and
 * afterwards only restores the selected page. Loading and progress messages toggle overlays, and
 * OnPause drops every subscription. Back and up navigation first asks fragments' back handlers and
 * dirty-check callbacks, then pops the fragment back stack or finishes, relaunching the caller
 * when deep linked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using TinyIoC;

using AndroidResource = JalvaLix.Droid.Resource;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using LoadingState = JalvaLix.Core.Messages.LoadingIconState;
using ProgressState = JalvaLix.Core.Messages.ProgressOverlayState;

namespace JalvaLix.Droid.Activities {
    [Activity (Theme = "@style/Theme.PageIndicatorDefaults", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "jalvalix.droid.activities.MyCardsActivity")]
	public partial class CardDetailsActivity : AppCompatActivity, ITitle
	{
		/// <summary>
		/// Resolved once in the constructor; subscriptions made in OnResume are all removed by the
		/// single Unsubscribe(this) in OnPause.
		/// </summary>
		private readonly IMessageService _messageService;
		/// <summary>
		/// Replaced by a new instance on every OnResume; it stays null until the first resume,
		/// which OnConfigurationChanged checks before touching tabs.
		/// </summary>
		CardMasterViewModel _viewModel;

		private RelativeLayout     _progressWheel;
		private RelativeLayout     _progressBarLayout;
		private TextView           _progressSize;
		private ProgressBar        _progressBar;
		private ProgressBar        _indeterminateProgressBar;
		private TextView           _progressFileName;
		private TextView           _offlineIndicatorTextView;
		private CardDetailsAdapter _pagerAdapter;
		private ViewPager          _viewPager;
		private LinearLayout       _tabLayout;
		/// <summary>
		/// When true, closing the activity calls StartPreviousActivity before Finish.
		/// </summary>
		private bool               _isDeepLink;
		/// <summary>
		/// Both ids default to 0 when the intent carries no such extra.
		/// </summary>
		private long               _cardId;
		private long               _boardId;
		/// <summary>
		/// Falls back to MyCards when the Caller extra is missing or is not a CardDetailsCaller
		/// name.
		/// </summary>
		private CardDetailsCaller  _caller;
		private readonly IReachabilityManager _reachabilityManager;
	    /// <summary>
	    /// Set after the first successful AddTabs; later loaded messages only restore
	    /// _lastPageIndex instead of rebuilding the pager.
	    /// </summary>
	    private bool _tabsLoaded;
		private CardDetailsTabManager _tabManager;
		/// <summary>
		/// Recreated by each DrawActionTabBar and subscribed or unsubscribed together with the
		/// activity's resume and pause.
		/// </summary>
		private CardDetailsTabPageIndicator _cardDetailsTabPageIndicator;
		/// <summary>
		/// Index of the last selected tab other than Tasks; AddTabs puts the indicator back on it
		/// when tabs already exist.
		/// </summary>
		private int _lastPageIndex;

		/// <summary>
		/// Adapter over a dictionary keyed by zero-based tab position, which also gives the tab
		/// indicator each tab's icon and badge count.
		/// </summary>
		class CardDetailsAdapter : FragmentPagerAdapter, IIconTabsCollection
		{
			/// <summary>
			/// GetItem indexes by position directly, so keys must run contiguously from 0 to
			/// Count-1; AddTabs assigns them that way.
			/// </summary>
			readonly Dictionary<int,CardDetailsFragmentBase> _fragments;

			public CardDetailsAdapter (FragmentManager fm, Dictionary<int,
				CardDetailsFragmentBase> fragments) : base (fm)
			{
				_fragments = fragments;
			}

		    public override Fragment GetItem (int position)
			{
				return _fragments [position];
			}

			public override int Count {
				get {
					return _fragments.Count;
				}
			}

			public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) {
                return new Java.Lang.String(_fragments[position].Title);
            }

            public CardDetailsFragmentBase GetFragment(int key) {
                return _fragments[key];
            }

            public int GetTabIconResource(int key) {
                return _fragments[key].TabIconResourceId;
            }

            public int GetBadgeCount(int key) {
                return _fragments[key].BadgeCount;
            }
        }

		public CardDetailsActivity()
		{
			// Both services come from the current TinyIoC container when the activity object is
			// constructed.
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService> ();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager> ();
		}

		public CardMasterViewModel ViewModel
		{
			get { return _viewModel; }
		}

		/// <summary>
		/// Sets up the theme, layout, toolbar, intent values and view references; no view model
		/// exists yet, so tabs are not built here.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

		    SetTheme(AndroidResource.Style.CustomTabStyle);

			SetContentView (AndroidResource.Layout.RotatingCardDetails);
			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (AndroidResource.Id.my_toolbar);
			SetSupportActionBar (toolbar);

			var text = new SpannableString(GetString(AndroidResource.String.action_bar_card_details_tab_title));
			text.SetSpan(new FontSpan(this), 0, text.Length(), SpanTypes.ExclusiveExclusive);
			// The title starts empty; AddTabs sets it to the first fragment's title, and SetTitle
			// changes it later.
			SupportActionBar.Title = string.Empty;

			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetHomeButtonEnabled (true);

			_isDeepLink = Intent.GetBooleanExtra (Intents.IsDeeplink, false);
			_cardId     = Intent.GetLongExtra (Intents.CardId, 0);
			_boardId    = Intent.GetLongExtra (Intents.BoardId, 0);

			if (!Enum.TryParse (Intent.GetStringExtra (Intents.Caller), out _caller))
				_caller = CardDetailsCaller.MyCards;

			_progressWheel            = FindViewById<RelativeLayout> (Resource.Id.progress_wheel);
			_progressBarLayout        = FindViewById<RelativeLayout> (Resource.Id.progress_bar_layout);
			_progressSize             = FindViewById<TextView> (Resource.Id.progress_file_size);
			// The size label starts with zero bytes formatted by AsFileSize.
			_progressSize.Text        = string.Format ("{0}", "0".AsFileSize ());
			_progressBar              = FindViewById<ProgressBar> (Resource.Id.download_progress);
			_indeterminateProgressBar = FindViewById<ProgressBar> (Resource.Id.indeterminate_progress);
			_progressFileName         = FindViewById<TextView> (Resource.Id.progress_file_name);

			_viewPager       = FindViewById<ViewPager> (Resource.Id.pager);
			_tabLayout       = FindViewById<LinearLayout> (Resource.Id.tabs);
			_offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.offline_indicator);
		}

		/// <summary>
		/// The activity declares screen-size and orientation config changes, so it is not recreated
		/// on rotation; this redraws the tab bar and forwards the change to the visible fragment.
		/// </summary>
		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			if (_viewModel == null || _pagerAdapter == null)
				return;

			DrawActionTabBar ();

			// The adapter only holds CardDetailsFragmentBase instances, so the cast holds for any
			// current item.
			var fragment = (CardDetailsFragmentBase)_pagerAdapter.GetItem (_viewPager.CurrentItem);
			fragment.OnConfigurationChanged (newConfig);
		}

		protected override void OnResume()
		{
			base.OnResume ();
			_messageService.Subscribe<CardMasterLoadedMessage>(this, HandleCardMasterLoadedMessage);
			_messageService.Subscribe<CardSaveMessage>(this, CardSaveTypeMessageReceived);
			_messageService.Subscribe<LoadingOverlayMessage<LoadingState>>(this, LoadingOverlayMessageReceived);
			_messageService.Subscribe<ProgressOverlayMessage<ProgressState>>(this, ProgressOverlayMessageReceived);

			if (_cardDetailsTabPageIndicator != null)
				_cardDetailsTabPageIndicator.Subscribe();

			// A new view model on every resume means the card is loaded again each time the
			// activity returns to the foreground.
			_viewModel = new CardMasterViewModel(_cardId, _boardId, Core.JalvaLixApp.UserContext);
			_viewModel.Initialize ();

			// The offline banner is shown at once from the current reachability, then kept in step
			// through HandleConnectionChanged.
			_offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;
		}

		protected override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe (this);

			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;

			if (_cardDetailsTabPageIndicator != null)
				_cardDetailsTabPageIndicator.UnSubscribe ();
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			menu.Clear ();
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
            switch (item.ItemId)
            {
                // The toolbar's up button goes through OnBackPressed so the same unsaved-change
                // checks apply.
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

			return base.OnOptionsItemSelected (item);
		}

		public override void Finish ()
		{
			base.Finish ();
			// The slide-out animation is applied after Finish so it replaces the default exit
			// transition.
			OverridePendingTransition (Resource.Animation.card_slide_in_right, Resource.Animation.card_slide_to_right);
		}

		/// <summary>
        /// This will attempt to close the current activity but first will check
		///     if user has unsaved changes and propmt for discard if so.
        ///     Try to dismiss the last fragment on stack, then the next etc..
		///     If everything returns true then go ahead and close the activity
		/// </summary>
		public override void OnBackPressed()
		{
            // With back stack entries, only the fragment whose tag equals the top entry's name is
            // asked; a false result swallows the press, otherwise CloseActivity pops that entry.
            if (SupportFragmentManager.BackStackEntryCount > 0) {
                var lastEntryName = SupportFragmentManager.GetBackStackEntryAt (SupportFragmentManager.BackStackEntryCount-1).Name;
                var fragment = SupportFragmentManager.FindFragmentByTag (lastEntryName) as IOnBackPressedHandler;
                if(fragment != null)
                {
                    var handled = fragment.OnBackPressed ();
                    if (!handled)
                        return;
                }
            }
            else {
                // Without a back stack every fragment with a back handler is asked; the &&
                // short-circuits, so after the first false the later handlers are not called and
                // the close is cancelled.
                var returnVal = true;
                var fragmentManager = SupportFragmentManager?.Fragments;
                if (fragmentManager != null)
                {
                    foreach (var fragment in SupportFragmentManager.Fragments)
                    {
                        var abstractFrag = fragment as IOnBackPressedHandler;
                        if (abstractFrag != null)
                        {
                            returnVal = returnVal && abstractFrag.OnBackPressed();
                        }
                    }
                }
                if (!returnVal)
                    return;
            }
            CloseActivity ();
		}

		public override void SupportInvalidateOptionsMenu ()
		{
			// Posting to the ViewPager's queue defers the menu rebuild to a later pass of the UI
			// thread.
			_viewPager.Post (() => base.SupportInvalidateOptionsMenu ());
		}

		/// <summary>
		/// Only Start shows the wheel; every other state hides it.
		/// </summary>
		private void LoadingOverlayMessageReceived(LoadingOverlayMessage<LoadingState> message) {
			switch (message.Content) {
			case LoadingState.Start:
				AnimateLoadingIcon ();
				break;
			default:
				StopLoadingIcon ();
				break;
			}
		}

		/// <summary>
		/// Start resets the labels and shows the determinate bar when the total size is known,
		/// otherwise the indeterminate one; Stop hides all of them, and an unknown state throws
		/// NotSupportedException.
		/// </summary>
		private void ProgressOverlayMessageReceived(ProgressOverlayMessage<ProgressState> message)
		{
			switch (message.Content) {
			case ProgressState.Start:
				RunOnUiThread(() => {
					_progressSize.Text = string.Format ("{0}", "0".AsFileSize ());
					_progressFileName.Text = string.Empty;
					_progressBar.Progress = 0;
					_progressBarLayout.Visibility = ViewStates.Visible;

					if (message.Progress.TotalBytes > 0)
						_progressBar.Visibility = ViewStates.Visible;
					else
						_indeterminateProgressBar.Visibility = ViewStates.Visible;
				});
				break;
			case ProgressState.Progress:
				// Progress updates are ignored until at least one byte has arrived.
				if (message.Progress != null && message.Progress.BytesReceived > 0) {
					RunOnUiThread (() => {
						// Shows "received of total" when the total is known, otherwise only the
						// received size.
						_progressSize.Text = message.Progress.TotalBytes > 0 ? string.Format ("{0} of {1}", message.Progress.BytesReceived.ToString (CultureInfo.InvariantCulture).AsFileSize (), message.Progress.TotalBytes.ToString (CultureInfo.InvariantCulture).AsFileSize ()) : string.Format ("{0}", message.Progress.BytesReceived.ToString (CultureInfo.InvariantCulture).AsFileSize ());
						_progressFileName.Text = message.Progress.Filename;

						if (message.Progress.TotalBytes > 0) {
							// PercentComplete is scaled by 100 and truncated, so 0.425 becomes 42.
							_progressBar.Progress = (int)(100f * message.Progress.PercentComplete);
						}
					});
				}
				break;
			case ProgressState.Stop:
				RunOnUiThread (() => {
					_progressBarLayout.Visibility = ViewStates.Gone;
					_progressBar.Visibility = ViewStates.Gone;
					_indeterminateProgressBar.Visibility = ViewStates.Gone;
				});
				break;
			default:
				throw new NotSupportedException ("Progress Overlay State {0} is not supported.".FormatSafely (message.Content));
			}
		}

		private void AnimateLoadingIcon()
		{
			RunOnUiThread(() => {
				// NotTouchable blocks touch input while the wheel is visible; StopLoadingIcon
				// clears the flag again.
				Window.AddFlags (WindowManagerFlags.NotTouchable);
				_progressWheel.Visibility = ViewStates.Visible;
			});
		}

		private void StopLoadingIcon()
		{
			RunOnUiThread(() => {
				Window.ClearFlags (WindowManagerFlags.NotTouchable);
				_progressWheel.Visibility = ViewStates.Gone;
			});
		}

		/// <summary>
		/// Only reached from CloseActivity's close action for deep links. Board opens
		/// BoardActivity, Tasks pops the fragment back stack, and any other caller starts
		/// MyCardsActivity with NewTask and ClearTask plus the StartNew and deep-link extras.
		/// </summary>
		private void StartPreviousActivity()
		{
			KeyboardUtility.HideKeyboard (Window.DecorView);

            switch (_caller)
            {
                case CardDetailsCaller.Board:
                    var boardIntent = new Intent(this, typeof(BoardActivity));
                    StartActivity(boardIntent);
                    break;
                case CardDetailsCaller.Tasks:
                    var fragmentManager = SupportFragmentManager;
                    var fragmentTransaction = fragmentManager.BeginTransaction();
                    fragmentManager.PopBackStack ();
                    fragmentTransaction.Commit ();
                    break;
                default:
                    var intent = new Intent(this, typeof(MyCardsActivity));
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    intent.PutExtra(Intents.StartNew, true);
                    intent.PutExtra(Intents.IsDeeplink, _isDeepLink);
                    StartActivity(intent);
                    break;
			}
		}

		/// <summary>
		/// Either dismisses the top back stack fragment or closes the activity; a fragment that may
		/// hold unsaved edits receives the dismiss or close action to run once the user has
		/// decided.
		/// </summary>
		private void CloseActivity()
		{
			KeyboardUtility.HideKeyboard (Window.DecorView);

			var fm = SupportFragmentManager;
			if (fm.BackStackEntryCount > 0) {
				Action dismiss = () => {
					var transaction = fm.BeginTransaction ();
					fm.PopBackStack ();
					transaction.Commit ();
				};

				// The top entry's fragment is looked up twice, and whichever type cast succeeds
				// handles the dirty check; any other fragment is dismissed at once.
				var lastEntryFragmentTag = fm.GetBackStackEntryAt (fm.BackStackEntryCount-1).Name;
				var saveCommentFragment = fm.FindFragmentByTag (lastEntryFragmentTag) as SaveCommentFragment;
                var saveAttachmentFragment = fm.FindFragmentByTag (lastEntryFragmentTag) as SaveAttachmentFragment;

				if (saveCommentFragment != null) {
					saveCommentFragment.HandleDirtyOnClose (dismiss);
				} else  if (saveAttachmentFragment != null) {
					saveAttachmentFragment.HandleDirtyOnClose (dismiss);
				} else {
					dismiss ();
				}
			} else {
				Action close = () => {
					if (_isDeepLink)
						StartPreviousActivity ();
					this.Finish ();
				};

				// Only the first fragment in the manager is checked as a CardDetailsFragment; if
				// it is not one, the activity closes with no dirty check.
				var cardFragment = fm.Fragments == null || fm.Fragments.Count == 0 ? null : fm.Fragments [0] as CardDetailsFragment;
				if (cardFragment != null) {
					cardFragment.HandleDirtyOnClose (close);
				} else {
					close ();
				}
			}
		}

		/// <summary>
		/// On success the tabs are added and the loading overlay is stopped through a published
		/// message; on failure the overlay is stopped and the message text is shown as a long
		/// toast.
		/// </summary>
		private void HandleCardMasterLoadedMessage(CardLoadedBaseMessage message)
		{
			if (message.Success) {
                AddTabs();
				_messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
			}
			else
			{
				RunOnUiThread(() => {
					_messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
					Android.Widget.Toast.MakeText(this, message.MessageText, ToastLength.Long).Show();
				});
			}
		}

		private void DrawActionTabBar()
		{
			// Nothing is drawn until AddTabs has created the adapter.
			if (_viewPager == null || _pagerAdapter == null)
				return;

			// The old indicator is unsubscribed before it is replaced so only one stays
			// subscribed.
			if (_cardDetailsTabPageIndicator != null)
				_cardDetailsTabPageIndicator.UnSubscribe ();

			_cardDetailsTabPageIndicator = new CardDetailsTabPageIndicator(this, _tabManager);
			_cardDetailsTabPageIndicator.Subscribe ();
			ActivityUtility.DrawActionBarTabs (this, _viewPager, _tabLayout, _cardDetailsTabPageIndicator);
		}

		public void OnTabPageSelected (object sender, EventArgs e)
		{
			var tabPageIndicator = sender as TabPageIndicator;
			var tasksTabPosition = _tabManager.GetPosition (CardDetailsTab.Tasks);
			// Details always takes position 0, so the Tasks tab must be above 0. Selecting it does
			// not stay on the pager page but opens TasksActivity with the card as JSON; any other
			// selection is remembered.
			if (tasksTabPosition > 0 && tasksTabPosition == tabPageIndicator.CurrentItem) {
				var tasksIntent = new Intent (this, typeof(TasksActivity));
				tasksIntent.PutExtra ("Card", _viewModel.Card.ToJsonOrEmptyString ());
				this.StartActivity(tasksIntent);
	            this.OverridePendingTransition(Resource.Animation.card_slide_in_left, Resource.Animation.card_slide_to_left);
			} else {
				_lastPageIndex = tabPageIndicator.CurrentItem;
			}
		}

		/// <summary>
		/// Tab positions are given in the order Details, Comments, Attachments, Tasks, Connections,
		/// skipping disabled ones. With comments off and attachments and tasks on, this gives
		/// Details 0, Attachments 1, Tasks 2.
		/// </summary>
		private void AddTabs()
		{
			if (_tabsLoaded) {
				RunOnUiThread (() => {
					if (_cardDetailsTabPageIndicator != null && _cardDetailsTabPageIndicator.CurrentItem != _lastPageIndex)
						_cardDetailsTabPageIndicator.CurrentItem = _lastPageIndex;
				});
				return;
			}

			var fragments = new Dictionary<int,CardDetailsFragmentBase> ();
			int position = 0;
			var fragmentList = SupportFragmentManager.Fragments;
			// When the fragment manager already holds fragments, the existing instance of each
			// type is reused instead of a new one; SingleOrDefault throws if two fragments share a
			// type.
			var hasFragments = fragmentList != null && fragmentList.Count > 0;

			_tabManager = new CardDetailsTabManager ();
			_tabManager.Initialize ();

			// Details
			_tabManager.SetPosition (CardDetailsTab.Details, position);
			var detailsFragment = hasFragments ? fragmentList.SingleOrDefault (f => f?.GetType() == typeof(CardDetailsFragment)) : 
				new CardDetailsFragment(_viewModel.Card, _viewModel.Board, _viewModel.TaskBoard);
			fragments.Add(position++, detailsFragment as CardDetailsFragmentBase);

			// Comments
			if (_viewModel.Board.AllowComments)
			{
				_tabManager.SetPosition (CardDetailsTab.Comments, position);
				var commentsFragment = hasFragments ? fragmentList.SingleOrDefault (f => f?.GetType() == typeof(CardCommentsFragment)) :
					new CardCommentsFragment(_viewModel.Card, _viewModel.Board);
				fragments.Add(position++, commentsFragment as CardDetailsFragmentBase);
			}

			// Attachments
			if (_viewModel.Board.AllowAttachments)
			{
				_tabManager.SetPosition (CardDetailsTab.Attachments, position);
				var attachmentsFragment = hasFragments ? fragmentList.SingleOrDefault (f => f?.GetType() == typeof(CardAttachmentsFragment)) :
					new CardAttachmentsFragment(_viewModel.Card, _viewModel.Board);
				fragments.Add(position++, attachmentsFragment as CardDetailsFragmentBase);
			}

			// Tasks
			if (_viewModel.AllowTasks)
			{
				_tabManager.SetPosition (CardDetailsTab.Tasks, position);
				var tasksFragment = hasFragments ? fragmentList.SingleOrDefault (f => f?.GetType() == typeof(TasksPlaceholderFragment)) :
					new TasksPlaceholderFragment(_viewModel.Card);
				fragments.Add(position++, tasksFragment as CardDetailsFragmentBase);
			}

			// Connections
			if (_viewModel.AllowConnections)
			{
				_tabManager.SetPosition (CardDetailsTab.Connections, position);
				var connectionsFragment = hasFragments ? fragmentList.SingleOrDefault (f => f?.GetType() == typeof(CardConnectionsFragment)) : 
					new CardConnectionsFragment(_viewModel.Card, _viewModel.Board, _viewModel.ConnectedBoards);
				fragments.Add(position++, connectionsFragment as CardDetailsFragmentBase);
			}

			// The adapter, title and pager are set on the UI thread. An OffscreenPageLimit equal
			// to the tab count keeps every page alive.
			RunOnUiThread(() => {
				_pagerAdapter = new CardDetailsAdapter (SupportFragmentManager, fragments);
				var fragment=_pagerAdapter.GetFragment(0);
				SupportActionBar.Title = fragment.Title;
				_viewPager.Adapter = _pagerAdapter;
				_viewPager.OffscreenPageLimit = fragments.Count;
				DrawActionTabBar();
			});

			// Set right away, possibly before the UI-thread block above has run.
			_tabsLoaded = true;
		}

        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            RunOnUiThread(() => {
				// Runs on the UI thread because ConnectionChanged may be raised from another
				// thread.
				_offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			});
        }

		/// <summary>
		/// Implements ITitle by replacing the action bar title.
		/// </summary>
		public void SetTitle(string title)
		{
			SupportActionBar.Title = title;
		}
	}
}
