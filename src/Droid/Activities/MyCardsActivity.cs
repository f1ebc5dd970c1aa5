/*
 * Shows the user's cards as two swipeable pages, assigned cards and subscribed cards, under a tab
 * bar inside the navigation-drawer base activity. OnCreate sets the toolbar title, attaches an
 * adapter that holds one fragment per page to the ViewPager, and draws the tab bar. OnResume
 * registers the device for notifications, starts a background sync, records My Cards as the
 * preferred page unless opened from a deep link, and hooks connection changes and the tab
 * indicator; OnPause undoes these hooks. TypesToRefresh is shared state: InitializeTypesToRefresh
 * fills it with every page's fragment type, and each read of ShouldClearCards consumes the current
 * page's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using TinyIoC;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// Orientation, keyboard and screen-size changes are declared as handled, so Android calls
    /// OnConfigurationChanged instead of recreating the activity; the pager and its fragments
    /// survive rotation and only the tab bar is redrawn.
    /// </summary>
    [Activity(Name = "jalvalix.droid.activities.MyCardsActivity", Theme = "@style/Theme.PageIndicatorDefaults", LaunchMode = LaunchMode.SingleTask, AlwaysRetainTaskState = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class MyCardsActivity : NavigationDrawerFragmentActivity, IClearCardsOnGrid
    {
        MyCardsAdapter pagerAdapter;
        ViewPager viewPager;
        TextView _offlineIndicatorTextView;
        readonly IMessageService _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
        private LinearLayout _tabLayout;
        readonly IReachabilityManager _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        readonly ISettingsService _settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
        readonly INotificationService _notificationService = TinyIoCContainer.Current.Resolve<INotificationService>();
        private MyCardsTabPageIndicator _myCardsTabPageIndicator;
        /// <summary>
        /// Read once in OnCreate from the launching intent; when true, OnResume skips saving My
        /// Cards as the user's preferred page.
        /// </summary>
        private bool _isDeepLink;
        /// <summary>
        /// True only between OnResume and OnPause, so a tab indicator rebuilt by DrawActionTabBar
        /// while paused is not subscribed early.
        /// </summary>
        private bool _isResumed;

        /// <summary>
        /// A fixed two-page adapter: position 0 is the assigned-cards fragment and position 1 the
        /// subscribed-cards fragment, both created once in the constructor. Any other position
        /// throws KeyNotFoundException from the dictionary lookup.
        /// </summary>
        class MyCardsAdapter : FragmentPagerAdapter, ITextTabsCollection
        {
            private readonly Dictionary<int, CardsFragmentBase> pageReferenceMap;

            public MyCardsAdapter(Android.Support.V4.App.FragmentManager fm) : base(fm)
            {
                pageReferenceMap = new Dictionary<int, CardsFragmentBase>
                {
                    {0, new AssignedCardsFragment()},
                    {1, new SubscribedCardsFragment()}
                };
            }
            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                return pageReferenceMap[position];
            }
            public override int Count
            {
                get { return pageReferenceMap.Count; }
            }
            public override ICharSequence GetPageTitleFormatted(int position)
            {
                // Titles are upper-cased here, and GetTabText converts this same value back to a
                // .NET string, so tab labels are upper case too.
                return new Java.Lang.String(pageReferenceMap[position].Title.ToUpper());
            }
            public string GetTabText(int key)
            {
                return GetPageTitleFormatted(key).ToString();
            }
            public CardsFragmentBase GetFragment(int key)
            {
                return pageReferenceMap[key];
            }
            public List<CardsFragmentBase> GetFragments()
            {
                return pageReferenceMap.Values.ToList();
            }
        }

        /// <summary>
        /// Fragment types whose cards still need clearing. OnCreate sets it to an empty list, so
        /// ShouldClearCards works before InitializeTypesToRefresh has run.
        /// </summary>
        public List<Type> TypesToRefresh { get; set; }

        /// <summary>
        /// Reading this has a side effect: it returns true at most once per listed type. Example:
        /// after InitializeTypesToRefresh the list is [Assigned, Subscribed]; with page 0 current,
        /// the first read returns true and removes Assigned, and a second read returns false.
        /// Subscribed stays listed until page 1 is current. It returns false while the pager or its
        /// adapter is not set.
        /// </summary>
        public bool ShouldClearCards
        {
            get
            {
                if (viewPager == null || viewPager.Adapter == null)
                    return false;

                var isAssignedCards = false;
                // The cast relies on OnCreate having assigned a MyCardsAdapter to the pager.
                var cardsFragmentBase = ((MyCardsAdapter)viewPager.Adapter).GetFragment(viewPager.CurrentItem);
                var type = cardsFragmentBase.GetType();
                if (TypesToRefresh.Contains(type))
                {
                    TypesToRefresh.Remove(type);
                    isAssignedCards = true;
                }

                return isAssignedCards;
            }
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            DrawActionTabBar();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Clear();
            MenuInflater.Inflate(Resource.Menu.my_cards, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// After add_card starts AddCardActivity, the item is still passed to the base class, so
        /// both branches end in the drawer-toggle check there.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.add_card:
                    AddCard();
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }

            return base.OnOptionsItemSelected(item);
        }

        public void InitializeTypesToRefresh()
        {
            if (viewPager == null || viewPager.Adapter == null)
                return;

            // Replaces the list instead of adding to it, so types already consumed by
            // ShouldClearCards become pending again.
            TypesToRefresh = ((MyCardsAdapter)viewPager.Adapter).GetFragments().Select(frag => frag.GetType()).ToList();
        }

        /// <summary>
        /// Unlike the base version, this uses the downloaded bitmap itself, rounded at its own
        /// width and height, and does nothing when the bitmap is null.
        /// </summary>
        public override void OnLoaded(ImageView imageView, Bitmap bitmap, string p2, bool p3)
        {
            if (ProfileButton != null && bitmap != null)
            {
                ProfileButton.SetImageDrawable(ViewUtility.GetRoundedDrawable(new BitmapDrawable(bitmap), bitmap.Width, bitmap.Height));
                ProfileButton.Invalidate();
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must be set before the base OnPostCreate runs after OnCreate, because that is where
            // the drawer toggle is created only when this flag is true.
            DrawerToggleEnabled = true;

            _isDeepLink = Intent.GetBooleanExtra(Intents.IsDeeplink, false);

            SetTheme(Resource.Style.Theme_PageIndicatorDefaults);
            // The base OnPostCreate looks up the drawer, navigation view and toolbar in this
            // layout, so the content view has to be set here first.
            SetContentView(Resource.Layout.NavigationDrawerFrameLayout);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar);
            SetSupportActionBar(toolbar);

            var fontSpan = new SpannableString(_applicationSettings.MyCardsFeatureName);
            fontSpan.SetSpan(new FontSpan(this), 0, fontSpan.Length(), SpanTypes.ExclusiveExclusive);

            var title = fontSpan.ToString();

            SupportActionBar.Title = title;
            // Both titles hold the same text, so the base class's drawer open, close and slide
            // handlers leave the visible title unchanged.
            DrawerTitle = ActivityTitle = title;

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            
            pagerAdapter = new MyCardsAdapter(SupportFragmentManager);
            viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            viewPager.Adapter = pagerAdapter;

            _tabLayout = FindViewById<LinearLayout>(Resource.Id.tabLayout);
            _offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.offlineIndicatorTextView);
            TypesToRefresh = new List<Type>();
            // Needs viewPager and _tabLayout already found. _isResumed is still false here, so the
            // indicator is subscribed later, in OnResume.
            DrawActionTabBar();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _notificationService.RegisterDevice(JalvaLixApp.UserContext.ToActionContext());
            // The sync is started without being awaited, so OnResume carries on at once; 3000 is
            // passed through unchanged to TryBeginSync.
            TaskUtility.RunAsync(async () => await JalvaLixApp.SyncService.TryBeginSync(3000));

            Throw.IfAnyNull(() => JalvaLixApp.UserContext, () => JalvaLixApp.UserContext.User);

            if (!_isDeepLink)
                _settingsService.SavePreferredPageUserSetting(NavigationItem.MyCards, JalvaLixApp.UserContext.User.Id);
            
            // HandleConnectionChanged only runs when the event fires, so the current connection
            // state is applied here first.
            _offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
            _myCardsTabPageIndicator.Subscribe();
            _isResumed = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Drops every message subscription this activity holds with the message service.
            _messageService.Unsubscribe(this);
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            _isResumed = false;
            _myCardsTabPageIndicator.UnSubscribe();
        }

        void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // The event may be raised off the UI thread, so the visibility change is posted to it.
            RunOnUiThread(() => _offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible);
        }

        void AddCard()
        {
            TrackingHelper.Track(TrackingEvents.AddMyCard, JalvaLixApp.UserContext);
            var addCardActivityIntent = new Intent(this, typeof(AddCardActivity));
            // ReorderToFront brings an AddCardActivity already in the task to the front instead of
            // stacking a second one.
            addCardActivityIntent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(addCardActivityIntent);
            OverridePendingTransition(Resource.Animation.slide_in, Resource.Animation.slide_out);
        }

        /// <summary>
        /// The old indicator is unsubscribed before it is replaced so that it stops receiving
        /// updates. The new one is subscribed only while resumed, which keeps Subscribe and
        /// UnSubscribe paired with OnResume and OnPause.
        /// </summary>
        private void DrawActionTabBar()
        {
            if (_myCardsTabPageIndicator != null)
                _myCardsTabPageIndicator.UnSubscribe();

            _myCardsTabPageIndicator = new MyCardsTabPageIndicator(this);
            this.DrawActionBarTabs(viewPager, _tabLayout, _myCardsTabPageIndicator);
            if (_isResumed)
                _myCardsTabPageIndicator.Subscribe();
        }
    }
}
