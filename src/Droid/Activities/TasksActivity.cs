/*
 * Shows the tasks of a card passed in the intent as JSON, with one tab and ViewPager page per lane
 * from the task card view model. The first OnResume starts TaskCardsViewModel.LoadCards. Its
 * CardsLoadedMessage or TaskCardsLoadErrorMessage sets _lanesShown and rebuilds the pages, after
 * which each lane page handles its own loading and the add-task item can appear. Message,
 * connection and tab indicator subscriptions last from OnResume to OnPause, and an offline banner
 * follows the reachability manager.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using ServiceStack;
using TinyIoC;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// Tasks of one card, one tab per task board lane. Loading pages stand in for the lanes until
    /// the task board is first loaded; after that each lane page loads its own cards.
    /// </summary>
    [Activity(Theme = "@style/Theme.PageIndicatorDefaults", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class TasksActivity : AppCompatActivity
    {
        private readonly IMessageService _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
        private readonly IReachabilityManager _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        private TaskCardsViewModel _viewModel;
        private ViewPager _viewPager;
        private LinearLayout _tabLayout;
        private TextView _offlineIndicatorTextView;
        private TasksTabPageIndicator _tasksTabPageIndicator;
        /// <summary>
        /// False until the first load finishes or fails. While false, ShowPages builds loading
        /// pages, OnResume starts a load, and load messages are handled; once true, later ones are
        /// ignored.
        /// </summary>
        private bool _lanesShown;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTheme(Resource.Style.Theme_PageIndicatorDefaults);
            SetContentView(Resource.Layout.TasksLayout);

            SetSupportActionBar(FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_actionbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // The parent card comes as JSON in the Card extra, and its title becomes the screen
            // title.
            var card = Intent.GetStringExtra("Card").FromJson<Card>();
            _viewModel = new TaskCardsViewModel(card);
            SupportActionBar.Title = card.Title;

            _viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            _tabLayout = FindViewById<LinearLayout>(Resource.Id.tabLayout);
            _offlineIndicatorTextView = FindViewById<TextView>(Resource.Id.offlineIndicatorTextView);
            // Builds the loading pages now so the tabs appear before data arrives. It also creates
            // _tasksTabPageIndicator, which OnResume subscribes.
            ShowPages();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _messageService.Subscribe<CardsLoadedMessage>(this, OnCardsLoaded);
            _messageService.Subscribe<TaskCardsLoadErrorMessage>(this, OnTaskCardsLoadError);
            // Set from the current state on each resume, because connection changes are not
            // received while paused.
            _offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
            _tasksTabPageIndicator.Subscribe();

            // The lane pages load themselves once they exist.
            if (!_lanesShown)
                TaskUtility.RunAsync(async () => await _viewModel.LoadCards(JalvaLixApp.UserContext));
        }

        protected override void OnPause()
        {
            base.OnPause();
            _messageService.Unsubscribe(this);
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            _tasksTabPageIndicator.UnSubscribe();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Clear();
            MenuInflater.Inflate(Resource.Menu.tasks, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // FindItem returns null when the menu has no item with this id, which the ?. skips.
            // The item shows only after the lanes replace the loading pages and the view model
            // allows adding.
            menu.FindItem(Resource.Id.add_task)?.SetVisible(_lanesShown && _viewModel.CanShowAddTask);
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.add_task:
                    AddTask();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The new task goes into the lane of the open tab.
        /// </summary>
        private void AddTask()
        {
            TrackingHelper.Track(TrackingEvents.AddTaskCard, JalvaLixApp.UserContext);
            var intent = new Intent(this, typeof(AddCardActivity));
            intent.PutExtra(Intents.IsAddTask, true);
            // The add screen receives the board, task board, lane and parent card as JSON strings.
            // The lane is looked up by the pager's current index, so tab order has to match
            // GetLanes order.
            intent.PutExtra(Intents.BoardLite, _viewModel.BoardLite.ToJsonOrEmptyString());
            intent.PutExtra(Intents.TaskBoard, _viewModel.TaskBoard.ToJsonOrEmptyString());
            intent.PutExtra(Intents.Lane, _viewModel.GetLane(_viewPager.CurrentItem).ToJsonOrEmptyString());
            intent.PutExtra(Intents.TaskBoardParentCard, _viewModel.TaskBoardParentCard.ToJsonOrEmptyString());
            StartActivity(intent);
            OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.hold);
        }

        /// <summary>
        /// One page per lane: a loading page until the task board is loaded, then the lane's cards.
        /// A new adapter replaces the old pages; the open tab stays selected.
        /// </summary>
        private void ShowPages()
        {
            // Read before the new adapter is set and restored after it, so the same tab stays open
            // across the rebuild.
            var currentItem = _viewPager.CurrentItem;
            var adapter = new TasksAdapter(SupportFragmentManager);
            foreach (var lane in _viewModel.GetLanes())
            {
                // The cast gives both branches of the conditional the common Fragment type.
                var page = _lanesShown ? new TaskCardsFragment(_viewModel, lane) : (Android.Support.V4.App.Fragment)new TasksLoadingFragment();
                adapter.AddFrag(page, lane.Title.ToUpper());
            }
            _viewPager.Adapter = adapter;
            _viewPager.CurrentItem = currentItem;

            // The previous indicator is unsubscribed before it is replaced, so only the new one
            // receives messages.
            _tasksTabPageIndicator?.UnSubscribe();
            _tasksTabPageIndicator = new TasksTabPageIndicator(this);
            this.DrawActionBarTabs(_viewPager, _tabLayout, _tasksTabPageIndicator);
            // The lanes replace the loading pages while the screen is shown.
            if (_lanesShown)
                _tasksTabPageIndicator.Subscribe();
            // Recomputes the options menu so the add-task item follows the new _lanesShown value.
            SupportInvalidateOptionsMenu();
        }

        private void OnCardsLoaded(CardsLoadedMessage message)
        {
            // Skips messages from other view models and any after the first load, since the lane
            // pages handle later loads themselves.
            if (message.Sender != _viewModel || _lanesShown)
                return;

            RunOnUiThread(() =>
            {
                // Set on the UI thread just before ShowPages, which reads it to choose real lane
                // pages over loading pages.
                _lanesShown = true;
                ShowPages();
            });
        }

        /// <summary>
        /// A failed first load still shows the lanes, whose pages can then be refreshed.
        /// </summary>
        private void OnTaskCardsLoadError(TaskCardsLoadErrorMessage message)
        {
            if (message.Sender != _viewModel || _lanesShown)
                return;

            RunOnUiThread(() =>
            {
                Toast.MakeText(this, message.Text, ToastLength.Long).Show();
                _lanesShown = true;
                ShowPages();
            });
        }

        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // Connection events may come from another thread, so the banner update is posted to
            // the UI thread.
            RunOnUiThread(() => _offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible);
        }
    }
}
