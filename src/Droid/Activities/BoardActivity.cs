/*
 * Hosts the board screen: it builds a custom action bar title, places a BoardFragment bound to one
 * BoardViewModel, and drives that view model through the activity lifecycle. OnResume subscribes
 * to board loading and busy messages and to connectivity changes, restores a saved board and move
 * state when both were captured, initializes the board, and may open the boards list; OnPause
 * removes those subscriptions. Loading and busy messages switch a progress wheel and a
 * TouchableState, which DispatchTouchEvent checks to block every touch. OnSaveInstanceState and
 * OnRestoreInstanceState carry the board id and move state across recreation into the next
 * OnResume.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Koush;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Models;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using ServiceStack;
using ServiceStack.Text;
using TinyIoC;

namespace JalvaLix.Droid.Activities
{
	/// <summary>
	/// Board activity.
	/// </summary>
	[Activity(Theme = "@style/Theme.PageIndicatorDefaults", LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
	public class BoardActivity : NavigationDrawerFragmentActivity, IUrlImageViewCallback
	{
		/// <summary>
		/// Passed to the BoardViewModel when it is constructed; this class does nothing else with
		/// it.
		/// </summary>
		private const int CARD_SPACING = 2;
		private static readonly ILog log = LogManager.GetLogger(typeof(BoardActivity));
		private RelativeLayout _progressWheel;
		private readonly IMessageService _messageService;
		private TextView _title;
		private BoardFragment _boardFragment;
		private TextView _offlineIndicatorTextView;
		private readonly IReachabilityManager _reachabilityManager;
		private readonly BoardViewModel _viewModel;
		private readonly ISettingsService _settingsService;
		private readonly INotificationService _notificationService;
		/// <summary>
		/// Decides whether DispatchTouchEvent lets touches through. Board loading, busy messages
		/// and OnError switch it, and it is set back to touchable at the end of OnResume.
		/// </summary>
		private TouchableState _touchableState;
		/// <summary>
		/// Filled only by OnRestoreInstanceState and used once in OnResume, which resets it to 0
		/// after restoring. This keeps later resumes from restoring again.
		/// </summary>
		private long _boardId;
		/// <summary>
		/// Paired with _boardId. A restore happens only when both are set, so a board id with no
		/// move state skips the restore.
		/// </summary>
		private MoveCardState _moveCardState;
		private bool _isDeepLink;

		/// <summary>
		/// Services come from the current TinyIoC container, so they must be registered before
		/// Android creates this activity. The view model starts with an empty board and receives a
		/// real one during OnResume.
		/// </summary>
		public BoardActivity()
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_viewModel = new BoardViewModel(BoardLite.Empty, JalvaLixApp.UserContext, CARD_SPACING);
			_settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
			_notificationService = TinyIoCContainer.Current.Resolve<INotificationService>();
			_touchableState = new TouchableState();
		}

		public override void OnBackPressed()
		{
			// The fragment transaction in OnCreate is added to the back stack, so the base call
			// may only pop the board fragment. Finish then closes the activity, so the user never
			// sees an empty container.
			base.OnBackPressed();
			Finish();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// Removes any items already in the menu, so the menu holds only what the base
			// implementation adds.
			menu.Clear();
			return base.OnCreateOptionsMenu(menu);
		}

		public override void OnLoaded(ImageView p0, Bitmap p1, string p2, bool p3)
		{
			// Only the bitmap is used. A null bitmap, or a missing profile button, leaves the
			// current image as it is.
			if (ProfileButton != null && p1 != null)
			{
				ProfileButton.SetImageDrawable(ViewUtility.GetRoundedDrawable(new BitmapDrawable(p1), p1.Width, p1.Height));
				ProfileButton.Invalidate();
			}
		}

		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			// While the screen is not touchable, the event is reported as handled and never
			// reaches any view.
			return !_touchableState.IsTouchable() || base.DispatchTouchEvent(ev);
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The flag is copied into the view model and also decides whether OnResume saves My
			// Boards as the preferred page.
			_isDeepLink = Intent.GetBooleanExtra(Intents.IsDeeplink, false);
			_viewModel.IsDeepLink = _isDeepLink;

			// reset so this doesn't trigger on rotating
			Intent.PutExtra(Intents.IsDeeplink, false);

			DrawerToggleEnabled = true;

			SetTheme(Resource.Style.Theme_MenuActionBar);

			SetContentView(Resource.Layout.BoardFragment);

			var toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolBar);

			var ss = new SpannableString(Strings.BoardsTitle);
			ss.SetSpan(new FontSpan(this), 0, ss.Length(), SpanTypes.ExclusiveExclusive);
			var title = ss.ToString();
			SupportActionBar.Title = title;
			DrawerTitle = ActivityTitle = title;

			InitializeActionBar();

			_progressWheel = FindViewById<RelativeLayout>(Resource.Id.progressWheel);
			_offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.offlineIndicatorTextView);

			// Replace container with fragment
			var fm = SupportFragmentManager;
			// Adding the BoardFragment to the back stack is the reason OnBackPressed also calls
			// Finish.
			var ft = fm.BeginTransaction();
			_boardFragment = new BoardFragment(_viewModel);
			ft.Replace(Resource.Id.fragment, _boardFragment);
			ft.AddToBackStack(typeof(BoardFragment).ToString());
			ft.Commit();
		}

		protected async override void OnResume()
		{
			base.OnResume();

			// Register for push notifications
			_notificationService.RegisterDevice(JalvaLixApp.UserContext.ToActionContext());
			Throw.IfNull(() => _viewModel);

			// Subscriptions and the connectivity handler are added on every resume, before its first
			// await, and removed in OnPause. Moving either side breaks that pairing and leads to
			// duplicate handlers.
			_messageService.Subscribe<BoardLoadingMessage<LoadingIconState>>(this, OnBoardLoadingMessage);
			_messageService.Subscribe<BoardBusyMessage>(this, OnBoardBusyMessage);

			if (!_isDeepLink)
			{
				// Record the preferred page
				_settingsService.SavePreferredPageUserSetting(NavigationItem.MyBoards, JalvaLixApp.UserContext.User.Id);
			}

			_offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;

			_title.Click += BoardNameClicked;
			_title.Enabled = _viewModel.AllowBoardSelection;

			// After OnRestoreInstanceState sets these fields, the view model is restored once. The
			// fields are then cleared, so later resumes skip this step.
			if (_boardId != 0 && _moveCardState != null)
			{
				log.Debug($"Restoring BoardViewModel for board [{_boardId}]");
				await _viewModel.Restore(_boardId, _moveCardState);
				_boardId = 0;
				_moveCardState = null;
			}

			await _viewModel.SetBoardSelection();

			// Only the initialization after this point has errors routed to OnError, which shows
			// an alert, re-enables touches and hides the wheel.
			try
			{
				await _viewModel.InitalizeBoardLite();

				Throw.IfNull(() => _boardFragment);

				_boardFragment.IsReady = true;
				_boardFragment.Ready();
				UpdateBoardTitle();

				TrackingHelper.Track(TrackingEvents.BoardPage, JalvaLixApp.UserContext);
				// When the view model asks for the boards list, it opens after a 500 ms delay, on
				// the UI thread. Errors from that background task also go to OnError.
				var shouldShowBoardsList = await _viewModel.ShouldShowBoardsList();
				if (shouldShowBoardsList)
				{
					TaskUtility.RunAsync(async () =>
					{
						await Task.Delay(500);
						this.RunOnUiThread(StartBoardsActivity);
					}, OnError);
				}
			}
			catch (Exception e)
			{
				OnError(e);
			}

			// Runs whether initialization succeeded or failed. It refreshes the title's enabled
			// state and lets touches through again, so the screen is not left blocked.
			_title.Enabled = _viewModel.AllowBoardSelection;
			_touchableState.SetTouchable(true);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			if (_viewModel.Board != null)
			{
				// Saved only when a board exists. OnRestoreInstanceState reads a missing key as 0,
				// and OnResume treats 0 as nothing to restore.
				outState.PutLong("boardId", _viewModel.Board.Id);
			}

			if (_viewModel.MoveCardState != null)
			{
				outState.PutString("moveCardState", _viewModel.MoveCardState.ToJsonOrEmptyString());
			}

			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			log.Debug("Restoring Instance State");
			_boardId = savedInstanceState.GetLong("boardId");
			_moveCardState = savedInstanceState.GetString("moveCardState").FromJson<MoveCardState>();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Request code 0 is the only code handled, and only Canceled and Ok do anything. The
			// view model reads the flag or comment that is set here.
			if (requestCode == 0)
			{
				switch (resultCode)
				{
					case Result.Canceled:
						_viewModel.RevertMovePending = true;
						break;
					case Result.Ok:
						var wipOverrideComment = data.GetStringExtra("wipComment");
						_viewModel.MoveWithWipComment = wipOverrideComment;
						break;
				}
			}
		}

		protected override void OnPause()
		{
			base.OnPause();

			// Marks the fragment as not ready until the next OnResume sets it ready again.
			_boardFragment.IsReady = false;

			if (_title != null)
				_title.Click -= BoardNameClicked;
			// Removes every message subscription this activity holds, which undoes both Subscribe
			// calls made in OnResume.
			_messageService.Unsubscribe(this);
			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
		}

		/// <summary>
		/// The Export attribute makes this method callable from Java under the name setStartPage.
		/// </summary>
		[Export("setStartPage")]
		public void SetStartPage(string startPageBackdoorString)
		{
			var startPageBackdoor = startPageBackdoorString.FromJson<StartPageBackdoor>();
			// The page is saved, and the app restarted, only when the JSON parses, names a start
			// page and has a non-zero user id. ClearTask empties the task, so the app starts again
			// from SplashActivity.
			if (startPageBackdoor != null && startPageBackdoor.StartPage != NavigationItem.NotSet && startPageBackdoor.UserId != 0)
			{
				var settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
				settingsService.SavePreferredPageUserSetting(startPageBackdoor.StartPage, startPageBackdoor.UserId);
				var intent = new Intent(this, typeof (SplashActivity));
				intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
				StartActivity(intent);
				Finish();
			}
			else
			{
				log.Debug($"Unable to parse the startPage [{startPageBackdoorString}]");
			}
		}

		private void InitializeActionBar()
		{
			// The custom action bar view replaces the default title, which
			// SetDisplayShowTitleEnabled(false) hides. Tapping _title opens the boards list.
			var actionBarLayout = LayoutInflater.Inflate(Resource.Layout.BoardActionBarLayout, null);

			_title = actionBarLayout.FindViewById<TextView>(Resource.Id.activityTitle);
			_title.Text = ActivityTitle;

			SupportActionBar.SetDisplayShowCustomEnabled(true);
			SupportActionBar.SetDisplayShowTitleEnabled(false);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
			SupportActionBar.CustomView = actionBarLayout;
		}

		private void BoardNameClicked(object sender, EventArgs e)
		{
			Throw.IfNull(() => _viewModel);
			if (_viewModel.AllowBoardSelection)
			{
				TrackingHelper.Track(TrackingEvents.OpenBoardsList, JalvaLixApp.UserContext);
				CloseDrawer();
				StartBoardsActivity();
			}
		}

		private void OnBoardLoadingMessage(BoardLoadingMessage<LoadingIconState> message)
		{
			// Touches come back only on Stop, and the wheel shows only on Start. Any other state
			// blocks touches and hides the wheel.
			ToggleTouchable(message.Content == LoadingIconState.Stop);
			ToggleProgressWheel(message.Content == LoadingIconState.Start);
			UpdateBoardTitle();
		}

		private void OnBoardBusyMessage(BoardBusyMessage message)
		{
			ToggleTouchable(!message.IsBusy);
		}

		private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
		{
			// The connection event may be raised off the UI thread, so the view update is posted
			// to it.
			this.RunOnUiThread(() =>
			{
				_offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			});
		}

		private void UpdateBoardTitle()
		{
			RunOnUiThread(() =>
			{
				// The accent color is used when the view model asks for it; otherwise the normal
				// window title color is used. The title text is written to the action bar, the
				// drawer, ActivityTitle and _title.
				_title.SetTextColor(ColorUtility.GetColor(this, _viewModel.UseTitleAccentColor ? Resource.Color.accent : Resource.Color.windowTitle));
				var ss = new SpannableString(_viewModel.Title);
				ss.SetSpan(new FontSpan(this), 0, ss.Length(), SpanTypes.ExclusiveExclusive);
				var title = ss.ToString();
				SupportActionBar.Title = title;
				DrawerTitle = ActivityTitle = title;
				_title.Text = title;
			});
		}

		private void StartBoardsActivity()
		{
			// Tells the view model before the boards list opens. BoardNameClicked and the delayed
			// launch in OnResume both go through this method.
			_viewModel.ShowBoardsListRequested();
			var intent = new Intent(this, typeof(BoardsActivity));
			StartActivity(intent);
			OverridePendingTransition(Resource.Animation.activityfadein, Resource.Animation.activityfadeout);
		}

		private void OnError(Exception exc)
		{
			log.Error(exc);
			// A weak reference is passed, so the alert helper does not keep this activity alive.
			RunOnUiThread(() => AlertUtility.ShowAlert(new System.WeakReference<Activity>(this),
				StringUtility.FormatSafely("An error occurred while loading {0}.", Strings.MyBoardsFeatureName)));
			ToggleTouchable(true);
			ToggleProgressWheel(false);
		}

		private void ToggleTouchable(bool touchable)
		{
			RunOnUiThread(() =>
			{
				_touchableState.SetTouchable(touchable);
				// The title is enabled again because board selection may have changed while
				// touches were blocked.
				_title.Enabled = _viewModel.AllowBoardSelection;
			});
		}

		private void ToggleProgressWheel(bool show)
		{
			RunOnUiThread(() => _progressWheel.Visibility = show ? ViewStates.Visible : ViewStates.Gone);
		}

		/// <summary>
		/// Blocks touches, and after touches are turned back on, keeps blocking them for a further
		/// 250 ms.
		/// </summary>
		private class TouchableState
		{
			private bool _touchable;
			private long? _touchableStart;
			private const long TOUCHABLE_SLOP_IN_MILLISECONDS = 250;

			public TouchableState()
			{
				_touchable = true;
			}

			public bool IsTouchable()
			{
				// Example: touches are turned back on at uptime 1000. A touch at 1200 is blocked,
				// because 1200 is not greater than 1250; a touch at 1251 passes through.
				return _touchableStart.HasValue ? _touchable && SystemClock.UptimeMillis() > _touchableStart.Value + TOUCHABLE_SLOP_IN_MILLISECONDS : _touchable;
			}

			public void SetTouchable(bool touchable)
			{
				// The timer starts only on a change from not touchable to touchable. Setting true
				// while already true clears the timer, so touches pass at once.
				if (!_touchable && touchable)
				{
					_touchableStart = SystemClock.UptimeMillis();
				}
				else
				{
					_touchableStart = null;
				}

				_touchable = touchable;
			}
		}
	}
}
