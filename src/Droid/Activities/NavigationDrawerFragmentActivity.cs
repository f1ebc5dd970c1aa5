/*
 * Base activity for screens with a navigation drawer. It fills the drawer header from the current
 * user context, builds the drawer menu from a NavigationMenuViewModel, and turns menu taps into
 * screen changes, an account switch or opening the support URL. OnPostCreate looks up views that
 * the subclass's OnCreate must already have laid out: drawer_layout, navigation_view,
 * toolbar_actionbar and the header's text views. Event handlers are attached in OnResume and
 * detached in OnPause, and analytics starts and stops follow OnStart and OnStop. Each menu item's
 * enabled and checkable state follows the connection status, reapplied on resume and on every
 * connection change.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Koush;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using JalvaLix.Droid.Views;
using TinyIoC;
using URLImageViewHelper = Koush.UrlImageViewHelper;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// As the image callback, OnLoaded receives profile images loaded for buttons created with this
    /// activity.
    /// </summary>
    public class NavigationDrawerFragmentActivity : AppCompatActivity, IUrlImageViewCallback
    {
        /// <summary>
        /// Created in the constructor, so JalvaLixApp.UserContext must be set before any drawer
        /// activity is instantiated.
        /// </summary>
        readonly NavigationMenuViewModel _menuViewModel;
        DrawerLayout _drawerLayout;
        JalvaLixDrawerToggle _drawerToggle;
        NavigationView _navigationView;
        readonly IAccountService _accountService = TinyIoCContainer.Current.Resolve<IAccountService>();
        readonly IReachabilityManager _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        readonly IMessageService _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
        protected readonly IApplicationSettings _applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();

        public string ActivityTitle { get; set; }
        public string DrawerTitle { get; set; }
        /// <summary>
        /// Subclasses set this in OnCreate. When it is false, no toggle is created and every
        /// toggle-related step below is skipped.
        /// </summary>
        protected bool DrawerToggleEnabled { get; set; }
        protected JalvaLix.Droid.Views.ProfileButton ProfileButton { get; private set; }
        /// <summary>
        /// A second profile button, created in code with this activity as its callback. Only its
        /// rounded drawable is used, copied into ProfileButton by OnLoaded.
        /// </summary>
        private ProfileButton _myprofileButton;
        public NavigationDrawerFragmentActivity()
        {
            // This runs during construction, so JalvaLixApp.UserContext must already be set when
            // the activity is created.
            _menuViewModel = new NavigationMenuViewModel(JalvaLixApp.UserContext);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _drawerLayout.SetDrawerShadow(Resource.Drawable.drawer_shadow, (int)GravityFlags.Start);

            _navigationView = FindViewById<NavigationView>(Resource.Id.navigation_view);

            // The first header view must be a RelativeLayout; otherwise the cast yields null and
            // the next lookup throws.
            var drawerHeaderView = _navigationView.GetHeaderView(0) as RelativeLayout;

            ProfileButton = drawerHeaderView.FindViewById<ProfileButton>(Resource.Id.myProfileImage);

            // AvatarUrl is read without null checks here and on the next call, so the user context
            // and its account must be present.
            if (ProfileButton != null)
                ProfileButton.SetImageFromUrl(JalvaLixApp.UserContext.JalvaLixAccount.AvatarUrl);

            _myprofileButton = new ProfileButton(this, this);
            _myprofileButton.SetImageFromUrl(JalvaLixApp.UserContext.JalvaLixAccount.AvatarUrl);
            var displayNameTextView = drawerHeaderView.FindViewById<TextView>(Resource.Id.myDisplayNameTextView);
            if (displayNameTextView != null)
                displayNameTextView.Text = JalvaLixApp.UserContext?.User?.FullName;

            var usernameTextView = drawerHeaderView.FindViewById<TextView>(Resource.Id.myUsernameTextView);
            if (usernameTextView != null)
                usernameTextView.Text = JalvaLixApp.UserContext?.JalvaLixAccount?.UserName;


            var organizationTextView = drawerHeaderView.FindViewById<TextView>(Resource.Id.myOrganizationTextView);
            if (organizationTextView != null)
                organizationTextView.Text = JalvaLixApp.UserContext?.JalvaLixAccount?.Organization?.Title;

            // MyCardsActivity checks the My Cards entry; every other subclass checks Board View.
            var selectedMenuItem = (this is MyCardsActivity) ? _menuViewModel.MenuItemViewModels[_menuViewModel.IndexOf(MenuItem.MyCards)] : _menuViewModel.MenuItemViewModels[_menuViewModel.IndexOf(MenuItem.BoardView)];

            foreach (var menu in _menuViewModel.MenuItemViewModels)
            {
                // Items are added in view-model order, so menu index i matches
                // MenuItemViewModels[i]. SetMenuItemsAvailablity and the Support handler depend on
                // this, and the title doubles as the key that NavigationItemSelected maps back to
                // a MenuItem.
                var item = _navigationView.Menu.Add(menu.Title);
                item.SetChecked(menu == selectedMenuItem);
            }

            SetMenuItemsAvailablity();

            var titleFeatureNameTextView = FindViewById<TextView>(Resource.Id.titleFeatureNameTextView);
            titleFeatureNameTextView.Text = _menuViewModel.VersionString;

            if (DrawerToggleEnabled)
            {
                var actionBarToggleToolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar);
                if (actionBarToggleToolbar != null)
                {
                    _drawerToggle = new JalvaLixDrawerToggle(this, _drawerLayout, actionBarToggleToolbar, Resource.String.drawer_open, Resource.String.drawer_close);
                    // SyncState makes the toolbar's drawer icon match whether the drawer is
                    // currently open or closed.
                    _drawerToggle.SyncState();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _navigationView.NavigationItemSelected += NavigationItemSelected;
            if (DrawerToggleEnabled)
            {
                _drawerToggle.DrawerClosed += ActionBarDrawerClosed;
                _drawerToggle.DrawerOpened += ActionBarDrawerOpened;
                _drawerToggle.DrawerSlide += ActionBarDrawerSlid;
                // The toggle is registered as a drawer listener only while resumed, and OnPause
                // removes it again.
                _drawerLayout.AddDrawerListener(_drawerToggle);
            }

            // The connection may have changed while paused, and no handler was attached then, so
            // availability is reapplied.
            SetMenuItemsAvailablity();

            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _navigationView.NavigationItemSelected -= NavigationItemSelected;
            if (DrawerToggleEnabled)
            {
                _drawerToggle.DrawerClosed -= ActionBarDrawerClosed;
                _drawerToggle.DrawerOpened -= ActionBarDrawerOpened;
                _drawerToggle.DrawerSlide -= ActionBarDrawerSlid;
                _drawerLayout.RemoveDrawerListener(_drawerToggle);
            }
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Reports the activity's start and stop to Google Analytics so screen time is tracked
            // between OnStart and OnStop.
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toggle consumes taps on the toolbar's drawer icon; anything else falls through
            // to the base activity.
            if (DrawerToggleEnabled && _drawerToggle.OnOptionsItemSelected((item)))
                return true;

            return base.OnOptionsItemSelected(item);
        }

        public void CloseDrawer()
        {
            _drawerLayout.CloseDrawers();
        }

        void ActionBarDrawerClosed(object sender, ActionBarDrawerEventArgs e)
        {
            SupportActionBar.Title = ActivityTitle;
            SupportInvalidateOptionsMenu();
        }

        void ActionBarDrawerOpened(object sender, ActionBarDrawerEventArgs e)
        {
            TrackingHelper.Track(TrackingEvents.MenuOpened, JalvaLixApp.UserContext);
            SupportActionBar.Title = DrawerTitle;
            SupportInvalidateOptionsMenu();
        }

        void ActionBarDrawerSlid(object sender, ActionBarDrawerEventArgs e)
        {
            // The drawer title is shown as soon as the drawer starts moving, not only once it is
            // fully open.
            SupportActionBar.Title = DrawerTitle;
            SupportInvalidateOptionsMenu();
        }

        protected void FinishActivity()
        {
            FinishActivity(false);
        }

        protected void FinishActivity(bool isDeepLink)
        {
            // For a deep-link launch the task may have no parent screens. TaskStackBuilder starts
            // the declared parent chain first, so finishing lands the user on a parent screen.
            if (isDeepLink)
                Android.Support.V4.App.TaskStackBuilder.Create(this).AddParentStack(this).StartActivities();

            Finish();
            OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
        }

        void NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            // The tapped item is identified by its displayed title, via the view model's reverse
            // lookup.
            var selectedMenuItem = _menuViewModel.ValueOf(e.MenuItem.TitleFormatted.ToString());

            switch (selectedMenuItem)
            {
                // Switching accounts cancels background tasks, clears account and app state, and
                // restores default URLs. It then opens AccountActivity with NewTask and ClearTask,
                // which removes the task's existing activities.
                case MenuItem.Accounts:
                    TrackingHelper.Track(TrackingEvents.SwitchAccountMenuItem, JalvaLixApp.UserContext);
                    _messageService.Publish(new CancelBackgroundTaskMessage(this));
                    _accountService.Clear();
                    JalvaLixApp.Clear();
                    _applicationSettings.SetUrlDefaults();
                    var accounitIntent = new Intent(this, typeof(AccountActivity));
                    accounitIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    StartActivity(accounitIntent);
                    FinishActivity();
                    break;
                case MenuItem.MyCards:
                    _menuViewModel.TappedMenuItem(MenuItem.MyCards);
                    // Already on this screen, so the drawer is just closed instead of restarting
                    // the activity.
                    if (this is MyCardsActivity)
                    {
                        CloseDrawer();
                        break;
                    }
                    var myCardsIntent = new Intent(this, typeof(MyCardsActivity));
                    StartActivity(myCardsIntent);
                    FinishActivity();
                    break;
                case MenuItem.BoardView:
                    TrackingHelper.Track(TrackingEvents.MyBoardsMenuItem, JalvaLixApp.UserContext);
                    if (this is BoardActivity)
                    {
                        CloseDrawer();
                        break;
                    }
                    var myboardIntent = new Intent(this, typeof(BoardActivity));
                    StartActivity(myboardIntent);
                    FinishActivity();
                    break;
                // The support page opens elsewhere while this activity stays, so a posted runnable
                // runs after the tap is handled. It unchecks Support and re-checks the current
                // screen's item, for example My Cards on MyCardsActivity.
                case MenuItem.Support:
                    TrackingHelper.Track(TrackingEvents.ContactSupport, JalvaLixApp.UserContext);
                    ActivityUtility.OpenUrl(this, _applicationSettings.SupportUrl);
                    _navigationView.Post(new Java.Lang.Runnable(() =>
                    {
                        var supportIndex = _menuViewModel.IndexOf(MenuItem.Support);
                        _navigationView.Menu.GetItem(supportIndex).SetChecked(false);

                        var index = (this is MyCardsActivity) ? _menuViewModel.IndexOf(MenuItem.MyCards) : _menuViewModel.IndexOf(MenuItem.BoardView);
                        _navigationView.Menu.GetItem(index).SetChecked(true);
                    }));
                    break;
            }
        }

        void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            SetMenuItemsAvailablity();
        }

        /// <summary>
        /// The view model is updated first and then mirrored into the menu. Each item's index is
        /// captured before posting because connection events may arrive off the UI thread, and the
        /// menu may only be changed on that thread.
        /// </summary>
        void SetMenuItemsAvailablity()
        {
            _menuViewModel.UpdateWithConnectionStatus(_reachabilityManager.HasConnection);

            foreach ( var menuItemViewModel in _menuViewModel.MenuItemViewModels)
            {
                var menuItemIndex = _menuViewModel.MenuItemViewModels.IndexOf(menuItemViewModel);
                RunOnUiThread(() =>
                {
                    var navigationItem = _navigationView.Menu.GetItem(menuItemIndex);
                    navigationItem.SetEnabled(menuItemViewModel.IsAvailable);
                    navigationItem.SetCheckable(menuItemViewModel.IsAvailable);
                });
            }
        }

        /// <summary>
        /// The base version ignores the bitmap and copies _myprofileButton's rounded drawable;
        /// MyCardsActivity overrides this to round the bitmap itself.
        /// </summary>
        public virtual void OnLoaded(ImageView imageView, Bitmap bitmap, string p2, bool p3)
        {
            if (ProfileButton != null && _myprofileButton != null)
            {
                ProfileButton.SetImageDrawable(_myprofileButton.RoundedDrawable);
                ProfileButton.Invalidate();
            }
        }
    }
}
