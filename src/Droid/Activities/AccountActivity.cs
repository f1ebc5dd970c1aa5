/*
 * Shows the saved accounts in a list and lets the user sign in with one, add a new login, or
 * long-press one to remove it through a contextual action mode. OnCreate reads and strips the
 * navigation extras from the intent, then builds the view model and the list adapter. OnResume
 * attaches messages, connectivity and click handlers, then either redirects to login or hostname
 * entry or reloads the accounts; OnPause detaches each of them. Selecting an account runs the view
 * model's selection in the background, and the result comes back as an AccountSelectionMessage
 * that leads to the start page or to login, or hides the progress. The _isTapping and
 * _tryingToRemoveAccount flags gate taps, and the window is made non-touchable while a navigation
 * is pending.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Koush;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Models;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Views;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalvaLix.Droid.Activities
{
	[Activity(
		Theme = "@style/Theme.PageIndicatorDefaults",
		LaunchMode = LaunchMode.SingleTask,
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden,
		AlwaysRetainTaskState = true)]
	public class AccountActivity : LoginBaseActivity, ActionMode.ICallback, IUrlImageViewCallback
	{
		private AccountsViewModel _viewModel;
		private Toolbar _toolbar;
		private ListView _listView;
		private ListAdapter<JalvaLixAccount> _adapter;
		/// <summary>
		/// Taps are accepted only when no navigation is pending and no removal is under way; Reset
		/// and OnDestroyActionMode clear both flags.
		/// </summary>
		private bool CanTap => !_isTapping && !_tryingToRemoveAccount;
		private bool _isTapping, _tryingToRemoveAccount;
		private RelativeLayout _newAccountLoginLayout, _progressWheel;
		/// <summary>
		/// Set from intent extras in OnCreate and used once in OnResume, which clears them so that
		/// a later resume reloads the list instead of redirecting again.
		/// </summary>
		private bool _goToLogin, _goToHostname;
		private string _hostname;
		private ActionMode _actionMode;
		private JalvaLixAccount _accountToRemove;
		private TextView _offlineIndicatorTextView;
		private AlertDialog _alertDialog;
		/// <summary>
		/// Dimension resource id that ResizeToolbar applies as the toolbar height; ResizeToolbar
		/// reassigns it on every run.
		/// </summary>
		private int _toolbarHeightResource;

		protected override void ToggleProgress(bool visible)
		{
			// Background tasks and the base class navigation helpers call this, so the change is
			// posted to the UI thread; the null check covers calls made before OnCreate has found
			// the view.
			if (_progressWheel != null)
			{
				RunOnUiThread(() => _progressWheel.Visibility = visible ? ViewStates.Visible : ViewStates.Gone);
			}
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			// The attribute declares orientation and screen size changes as handled, so the
			// activity is not recreated on rotation and the toolbar height has to be recomputed
			// here.
			ResizeToolbar();
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetTheme(Resource.Style.Theme_PageIndicator);
			SetContentView(Resource.Layout.AccountLogin);

			_toolbar = FindViewById<Toolbar>(Resource.Id.accounts_toolbar);
			SetSupportActionBar(_toolbar);
			SpannableString s = new SpannableString(Strings.AccountsTitle);
			s.SetSpan(new FontSpan(this), 0, s.Length(), SpanTypes.ExclusiveExclusive);
			SupportActionBar.Title = s.ToString();
			SupportActionBar.SetDisplayHomeAsUpEnabled(false);
			SupportActionBar.SetHomeButtonEnabled(false);

			// Each extra is removed after it is read, so later reads of this Intent see the
			// defaults.
			_goToLogin = Intent.GetBooleanExtra(Intents.GoToLogin, false);
			Intent.RemoveExtra(Intents.GoToLogin);
			_goToHostname = Intent.GetBooleanExtra(Intents.GoToHostname, false);
			Intent.RemoveExtra(Intents.GoToHostname);
			_hostname = Intent.GetStringExtra(Intents.Hostname);
			Intent.RemoveExtra(Intents.Hostname);

			// The view model always receives a message: it stays None unless the extra holds
			// non-blank JSON, which ServiceStack.Text deserializes.
			IncomingPageMessage incomingPageMessage = IncomingPageMessage.None;
			string incomingPageMessageJsonString = Intent.GetStringExtra(Intents.IncomingMessage);
			if (!string.IsNullOrWhiteSpace(incomingPageMessageJsonString))
			{
				incomingPageMessage = ServiceStack.Text.JsonSerializer.DeserializeFromString<IncomingPageMessage>(incomingPageMessageJsonString);
			}
			Intent.RemoveExtra(Intents.IncomingMessage);

			_viewModel = new AccountsViewModel(incomingPageMessage);

			_progressWheel = FindViewById<RelativeLayout>(Resource.Id.accounts_rL_progress_wheel);

			_offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.accounts_offline_indicator_textview);

			_newAccountLoginLayout = FindViewById<RelativeLayout>(Resource.Id.accountLogin_relativeLayout_newAccountLogin);

			_listView = FindViewById<ListView>(Resource.Id.accountLogin_listView);
			// Row factory: it reuses convertView when one is given and otherwise inflates a new
			// row. A blank organization title hides that line and clears its text, so a recycled
			// row does not keep the previous account's organization.
			_adapter = new ListAdapter<JalvaLixAccount>(_viewModel.Accounts, (position, convertView, parent, list) =>
			{
				var account = list[position];
				var view = convertView ?? LayoutInflater.Inflate(Resource.Layout.AccountListItem, null);

				ProfileButton profileButton = view.FindViewById<ProfileButton>(Resource.Id.iv_account_avatar);
				if (profileButton != null)
				{
					// The activity is the image callback, so each finished avatar load reaches
					// OnLoaded, which redraws the list.
					profileButton.SetIUrlImageViewCallback(this);
					profileButton.SetImageFromUrl(account.AvatarUrl);
				}
				view.FindViewById<TextView>(Resource.Id.tv_account_username).Text = account.UserName;
				TextView organizationText = view.FindViewById<TextView>(Resource.Id.tv_account_organization);

				if (!string.IsNullOrWhiteSpace(account.Organization.Title))
				{
					organizationText.Visibility = ViewStates.Visible;
					organizationText.Text = account.Organization.Title;
				}
				else
				{
					organizationText.Visibility = ViewStates.Gone;
					organizationText.Text = string.Empty;
				}
				return view;
			});
			_listView.Adapter = _adapter;

			if (RequestedOrientation == ScreenOrientation.Landscape)
				_toolbarHeightResource = Resource.Dimension.toolbarPortraitHeight;
			else
				_toolbarHeightResource = Resource.Dimension.toolbarLandscapeHeight;
		}

		protected override void OnResume()
		{
			base.OnResume();

			TrackingHelper.Track(TrackingEvents.AccountPage, JalvaLixApp.UserContext);

			// Removes the touch block that a tap adds before navigating, so the screen responds
			// again when the user returns.
			Window.ClearFlags(WindowManagerFlags.NotTouchable);
			// Handlers attached here are detached in OnPause, so they act only while the activity
			// is in the foreground and are never attached twice.
			_messageService.Subscribe<AccountMessage>(this, OnAccountMessage);
			_messageService.Subscribe<AccountSelectionMessage>(this, OnAccountSelectionMessage);

			_offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;

			_listView.ItemClick += AccountLoginTapped;
			_listView.ItemLongClick += AccountLoginLongTapped;
			_newAccountLoginLayout.Click += NewAccountLoginTapped;

			JalvaLixApp.Clear();
			if (!(JalvaLixApp.DeepLink is OverrideEnvironmentDeepLink))
				_applicationSettings.SetUrlDefaults();

			// Only one path runs per resume, and a pending login redirect takes precedence over a
			// hostname redirect. Passing viaAccounts false sends the user straight to
			// LoginActivity rather than back here. With no redirect, the current account is
			// cleared and the list is loaded again.
			if (_goToLogin)
			{
				_goToLogin = false;
				GoToLogin(_hostname, false);
			}
			else if (_goToHostname)
			{
				_goToHostname = false;
				GoToHostname(false);
			}
			else
			{
				_viewModel.ClearCurrentAccount();
				_viewModel.Init();
			}
		}

		protected override void OnPause()
		{
			Window.ClearFlags(WindowManagerFlags.NotTouchable);

			// The action mode stays open while a removal is under way. Otherwise it is finished,
			// and Reset clears the selection and flags.
			if (!_tryingToRemoveAccount)
				FinishActionMode();

			if (_alertDialog != null)
			{
				_alertDialog.Dismiss();
			}

			_messageService.Unsubscribe(this);

			_listView.ItemClick -= AccountLoginTapped;
			_listView.ItemLongClick -= AccountLoginLongTapped;
			_newAccountLoginLayout.Click -= NewAccountLoginTapped;
			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
			ToggleProgress(false);
			base.OnPause();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			// Only the two gating flags are saved; _accountToRemove and _actionMode are not kept
			// across recreation.
			outState.PutBoolean("_isTapping", _isTapping);
			outState.PutBoolean("_tryingToRemoveAccount", _tryingToRemoveAccount);

			base.OnSaveInstanceState(outState);
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			_isTapping = savedInstanceState.GetBoolean("_isTapping");
			_tryingToRemoveAccount = savedInstanceState.GetBoolean("_tryingToRemoveAccount");

			base.OnRestoreInstanceState(savedInstanceState);
		}

		#region IUrlImageViewCallback

		/// <summary>
		/// Redraws every row whenever any avatar bitmap arrives, so the image shows up in its list
		/// item.
		/// </summary>
		public void OnLoaded(ImageView imageView, Bitmap bitmap, string url, bool p3)
		{
			_adapter.NotifyDataSetChanged();
		}

		#endregion

		#region ICallback ActionMode Method Overrides

		/// <summary>
		/// Only the remove item is handled. It opens a confirmation alert, and the removal itself
		/// happens in RemoveAccount if the user confirms. Any other item returns false.
		/// </summary>
		public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
		{
			_tryingToRemoveAccount = true;
			switch (item.ItemId)
			{
				case Resource.Id.remove:
					RemoveAccountLogin();
					break;
				default:
					return false;
			}
			_tryingToRemoveAccount = false;
			return false;
		}

		public bool OnCreateActionMode(ActionMode mode, IMenu menu)
		{
			mode.Title = string.Empty;
			MenuInflater.Inflate(Resource.Menu.removeBoard, menu);
			ResizeToolbar();
			return true;
		}

		public void OnDestroyActionMode(ActionMode mode)
		{
			_actionMode = null;
			_isTapping = false;
			_tryingToRemoveAccount = false;
			// Runs whenever the mode ends, including a dismissal by the user. It clears the gating
			// flags and recomputes the toolbar height for the non-action-mode case.
			ResizeToolbar();
		}

		public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
		{
			// Titles the remove item with the selected account on two lines, e.g. "Remove
			// jdoe\nSales"; a null organization leaves the second line empty.
			var remove = menu.FindItem(Resource.Id.remove);

			if (_accountToRemove != null)
			{
				remove.SetTitle(string.Format("Remove {0}\n{1}", _accountToRemove.UserName, _accountToRemove.Organization?.Title));
			}

			return false;
		}

		#endregion

		private void RemoveAccountLogin()
		{
			// Confirming runs RemoveAccount and cancelling runs FinishActionMode. The shown dialog
			// is kept so OnPause can dismiss it; if no alert builder is returned, nothing is
			// shown.
			var confirmCancelAlert = AlertUtility.GetConfirmCancelAlert(new WeakReference<Activity>(this), _viewModel.GetRemoveAccountMessageText(_accountToRemove), RemoveAccount, FinishActionMode);
			if (confirmCancelAlert != null)
			{
				_alertDialog = confirmCancelAlert.Show();
			}
		}

		/// <summary>
		/// Clears any pending deep link and blocks touches until OnResume lifts the block.
		/// FinishActionMode runs whether or not the tap was accepted, which closes any open removal
		/// mode.
		/// </summary>
		private void NewAccountLoginTapped(object sender, EventArgs e)
		{
			if (CanTap)
			{
				TrackingHelper.Track(TrackingEvents.AddNewLogin);
				Window.AddFlags(WindowManagerFlags.NotTouchable);
				JalvaLixApp.DeepLink = null;
				_isTapping = true;
				StartActivity(typeof(HostnameActivity));
			}
			FinishActionMode();
		}

		private void AccountLoginTapped(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (CanTap)
			{
				TrackingHelper.Track(TrackingEvents.Account);
				Window.AddFlags(WindowManagerFlags.NotTouchable);
				_isTapping = true;
				// Asks background work listening for this message to stop before the account
				// switch starts.
				_messageService.Publish(new CancelBackgroundTaskMessage(this));

				// The adapter item is converted back to an account. If the conversion gives null,
				// the user goes to hostname entry instead. Otherwise the selection runs off the UI
				// thread and reports back through OnAccountSelectionMessage, and the flags set
				// here stay set until Reset or a redirect.
				var account = _listView.Adapter.GetItem(e.Position).ToNetObject<JalvaLixAccount>();
				if (account != null)
				{
					RunOnUiThread(() =>
					{
						ToggleProgress(true);
					});
					JalvaLixApp.DeepLink = null;
					TaskUtility.RunAsync(async () =>
					{
						await _viewModel.AccountSelected(account);
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						StartActivity(typeof(HostnameActivity));
					});
				}
			}
		}

		private void AccountLoginLongTapped(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			// A long press toggles the action mode: with none open, it opens one for the pressed
			// account, and with one open, it closes it. If the item cannot be read as an account,
			// the new mode is closed at once.
			if (_actionMode == null)
			{
				_isTapping = true;
				_actionMode = StartActionMode(this);
				var account = _listView.Adapter.GetItem(e.Position).ToNetObject<JalvaLixAccount>();
				if (account != null)
				{
					_accountToRemove = account;
					// Invalidate makes the framework call OnPrepareActionMode, which titles the
					// remove item from _accountToRemove.
					_actionMode.Invalidate();
				}
				else
				{
					FinishActionMode();
				}
			}
			else
			{
				FinishActionMode();
			}
		}

		/// <summary>
		/// Reset is called here as well as through OnDestroyActionMode, because OnDestroyActionMode
		/// runs only when a mode was open, yet the flags and touch block must be cleared either
		/// way.
		/// </summary>
		private void FinishActionMode()
		{
			RunOnUiThread(() =>
			{
				if (_actionMode != null)
				{
					_actionMode.Finish();
				}
			});
			Reset();
		}

		/// <summary>
		/// Posted to the UI thread because it is also reached from background tasks such as
		/// RemoveAccount.
		/// </summary>
		private void Reset()
		{
			RunOnUiThread(() =>
			{
				_accountToRemove = null;
				_isTapping = false;
				_tryingToRemoveAccount = false;
				ResizeToolbar();
				Window.ClearFlags(WindowManagerFlags.NotTouchable);
			});
		}

		/// <summary>
		/// Clears the tap state and the progress before showing the message, so the list is usable
		/// again after an error.
		/// </summary>
		private void ShowAlert(string message)
		{
			RunOnUiThread(() =>
			{
				Reset();
				ToggleProgress(false);
				AlertUtility.ShowAlert(new WeakReference<Activity>(this), message);
			});
		}

		private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
		{
			RunOnUiThread(() =>
			{
				_offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;
			});
		}

		/// <summary>
		/// In landscape with an action mode open, the toolbar takes the portrait-height dimension;
		/// in every other case it takes the landscape-height dimension. When the toolbar has no
		/// layout parameters, new ones are created and their height is then set to the same value.
		/// </summary>
		private void ResizeToolbar()
		{
			RunOnUiThread(() =>
			{
				if (_toolbar != null)
				{
					// Since we don't have access to very many resources from our core apps
					// we are going to have to programmatically adjust the toolbar when
					// our ActionMode is enabled in order to make the action menu fit on screen
					if (_actionMode != null && Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
					{
						_toolbarHeightResource = Resource.Dimension.toolbarPortraitHeight;
					}
					else
					{
						_toolbarHeightResource = Resource.Dimension.toolbarLandscapeHeight;
					}
					int toolbarHeight = (int)Resources.GetDimension(_toolbarHeightResource);
					var layoutParams = _toolbar.LayoutParameters ?? new ViewGroup.LayoutParams(toolbarHeight, ViewGroup.LayoutParams.MatchParent);
					layoutParams.Height = toolbarHeight;
					_toolbar.LayoutParameters = layoutParams;
				}
			});
		}

		private void OnAccountMessage(AccountMessage message)
		{
			if (_tryingToRemoveAccount)
				FinishActionMode();
			ToggleProgress(false);
			ShowAlert(message.Text);
		}

		/// <summary>
		/// Handles the outcome of AccountSelected. Error only hides the progress. Authorized
		/// fetches the start page from the view model and navigates there, which replaces the task.
		/// Unauthorized opens login for the message's hostname. Any other status does nothing.
		/// </summary>
		private async void OnAccountSelectionMessage(AccountSelectionMessage message)
		{
			switch (message.AccountSelectionStatus)
			{
				case AccountSelectionStatus.Error:
					ToggleProgress(false);
					break;
				case AccountSelectionStatus.Authorized:
					StartPageResult startPageResult = await _viewModel.GetStartPage();
					GoToStartPage(startPageResult);
					break;
				case AccountSelectionStatus.Unauthorized:
					GoToLogin(message.Hostname);
					break;
			}
		}

		/// <summary>
		/// Runs after the user confirms. _accountToRemove is read before FinishActionMode, whose
		/// Reset sets it to null. The adapter receives a fresh copy of the account list on the UI
		/// thread.
		/// </summary>
		private void RemoveAccount()
		{
			TaskUtility.RunAsync(async () =>
			{
				ToggleProgress(true);
				await _viewModel.RemoveAccount(_accountToRemove.UserId);
				RunOnUiThread(() =>
				{
					_adapter.UpdateDataSet(_viewModel.Accounts.ToList());
				});
				FinishActionMode();
				ToggleProgress(false);
			});
		}
	}
}
