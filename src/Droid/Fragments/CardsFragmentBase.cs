/*
 * Drives the paged card grid shared by the card list fragments. Lifecycle calls attach and detach
 * messenger, connectivity, refresh and subclass handlers. When the fragment becomes visible while
 * resumed, it asks the view model to load. A loaded message from a relevant sender triggers
 * DisplayCards, which fetches all cards and hands them to the CardsGrid. Scroll callbacks track
 * direction and flings to request the next page at the list end. Every change to swipe-to-refresh
 * goes through UpdateSwipeToRefresh, which also requires a connection and the list scrolled to its
 * top.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using JalvaLix.Droid.Views;
using TinyMessenger;

namespace JalvaLix.Droid.Fragments
{
    public abstract class CardsFragmentBase : PagerFragment, AbsListView.IOnScrollListener
    {
        bool isScrolling;
        bool isScrollingDown;
        /// <summary>
        /// First visible position seen at the previous scroll-state change; comparing the current
        /// one against it gives the scroll direction.
        /// </summary>
        private int mostRecentFirstListItem;

        /// <summary>
        /// Set when a fling starts and cleared at the next idle state.
        /// </summary>
        private bool fling;
        /// <summary>
        /// Records whether the last item was already visible when the current fling began.
        /// </summary>
        private bool atTheListEndAlready;

        /// <summary>
        /// True between OnResume and OnPause; OnUserVisible does nothing while it is false.
        /// </summary>
        private bool _resumed;

        protected readonly ILog log;
        protected readonly IMessageService _messageService;
        protected readonly IReachabilityManager _reachabilityManager;
        protected CardsGrid _cardsGrid;

        public abstract string Title { get; }
        protected abstract int LayoutId { get; }
        protected abstract PageTrackingEvent PageTrackingEvent { get; }
        protected abstract bool IsRelevantMessage(TinyMessageBase message);

        /// <summary>
        /// Only services are resolved here, because the view, grid and refresher do not exist until
        /// OnCreateView runs.
        /// </summary>
        protected CardsFragmentBase(ICardsViewModel viewModel)
        {
            ViewModel = viewModel;
            _messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
            _reachabilityManager = TinyIoC.TinyIoCContainer.Current.Resolve<IReachabilityManager>();
            log = LogManager.GetLogger(GetType());
        }

        public ICardsViewModel ViewModel { get; private set; }

        /// <summary>
        /// True while DisplayCards is fetching cards and passing them to the grid.
        /// </summary>
        public bool IsDisplayingCards { get; private set; }

        public SwipeRefreshLayout Refresher { get; private set; }

        /// <summary>
        /// Disables pull-to-refresh before showing the spinner so a pull cannot start a second
        /// load. StopLoadingIcon reverses the order, and its re-enable still passes the connection
        /// and top-of-list checks.
        /// </summary>
        public void StartLoadingIcon()
        {
            UpdateSwipeToRefresh(false);
            _cardsGrid.StartLoading();
        }
        
        public void StopLoadingIcon()
        {          
            _cardsGrid.StopLoading();
            UpdateSwipeToRefresh(true);
        }

        protected virtual void Subscribe()
        {
            
        }

        protected virtual void Unsubscribe()
        {
            
        }

        public override void OnResume()
        {
            base.OnResume();

            // Each subscription registers this fragment as the subscriber, matching the single
            // Unsubscribe(this) call in OnPause.
            _messageService.Subscribe<CardsLoadedMessage>(this, LoadCardsComplete);
            _messageService.Subscribe<CardsLoadErrorMessage>(this, LoadCardsError);
            _messageService.Subscribe<LoadingIconMessage<LoadingIconState>>(this, OnLoadingIconMessage);

            Subscribe();
            // Clears NotTouchable, set when a card was opened, so the grid takes touches again.
            Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
            
            _cardsGrid.Subscribe();
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;            


            Refresher.Refresh += OnSwipeToRefresh;

            // Set only after every handler is attached, so a load can begin only once the fragment
            // can receive the results.
            _resumed = true;

            // A page that was already visible before resume had its visibility ignored, so it is
            // replayed here.
            if (UserVisibleHint)
                OnUserVisible();
        }

        protected override void OnUserVisible() 
        {           
            base.OnUserVisible();
            
            // Visibility reported before OnResume is ignored; OnResume calls this method again
            // once subscriptions exist.
            if (!_resumed) return;


            if (Activity == null) return;

            TrackingHelper.Track(PageTrackingEvent, JalvaLixApp.UserContext);

            UpdateSwipeToRefresh(false);

            // The start-new flag is read once and then removed from the activity's intent. Later
            // visibility changes therefore take the normal path and restore the saved scroll
            // position.
            bool startNew = Activity.Intent.HasExtra(Intents.StartNew) && Activity.Intent.GetBooleanExtra(Intents.StartNew, false);
            Activity.Intent.RemoveExtra(Intents.StartNew);

            if (!startNew)
                _cardsGrid.InitializeListView();
            else
                _cardsGrid.OnStartNew();

            // LoadCards only asks the view model to load. The grid is filled when a relevant
            // CardsLoadedMessage reaches LoadCardsComplete.
            TaskUtility.Run(LoadCards);

            if (!startNew)
                _cardsGrid.RestoreListScrollPosition();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Cleared so OnUserVisible does nothing until the next OnResume; the lines below
            // detach exactly what OnResume attached.
            _resumed = false;

            Refresher.Refresh -= OnSwipeToRefresh;
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            _messageService.Unsubscribe(this);
            Unsubscribe();

            // The scroll position is saved before the grid drops its subscriptions so
            // OnUserVisible can restore it after the next resume.
            _cardsGrid.SaveListScrollPosition();
            _cardsGrid.Unsubscribe();
        }

        public override void OnStop()
        {
            _cardsGrid.OnActivityStop();
        	base.OnStop();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(LayoutId, container, false);

            // A new grid and refresher are built for each new view. OnResume, OnPause and the
            // scroll handlers dereference both, so this method must have run first.
            _cardsGrid = new CardsGrid(Activity, view, ViewModel, this);

            Refresher = view.FindViewById<SwipeRefreshLayout>(JalvaLix.Droid.Resource.Id.swipe_container);
            Refresher.SetColorSchemeResources(Android.Resource.Color.Black);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _cardsGrid.InitializeListView();
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // Only notes that scrolling has begun once the list has items; direction and paging
            // are decided in OnScrollStateChanged.
            if (!isScrolling && totalItemCount > 0)
                isScrolling = true;
        }

        public async void OnScrollStateChanged(AbsListView scrollingListView, [GeneratedEnum] ScrollState scrollState)
        {
            GridView listView = _cardsGrid.ListView;
            // Index of the last item, which is 19 for 20 items. The list counts as at its end when
            // the last visible position reaches it.
            int listHeight = scrollingListView.Count - 1;
            int lastItemOnScreen = listHeight;

            // Direction and refresh state are updated only for the grid's own list, while the
            // paging below runs for whichever list reported the change.
            if (scrollingListView.Id == listView.Id)
            {
                int mostRecentListItem = listView.FirstVisiblePosition;

                // For example, if the first visible position moves from 4 to 8, the user is
                // scrolling down and refresh is disabled. If it moves back to 2, refresh is
                // allowed again only when the list is at its top.
                if (mostRecentListItem > mostRecentFirstListItem)
                {
                    UpdateSwipeToRefresh(false);
                    isScrollingDown = true;
                }
                else if (mostRecentListItem < mostRecentFirstListItem)
                {
                                       
                    isScrollingDown = false;
                    UpdateSwipeToRefresh(scrollingListView.IsAtTop());
                }
                else if (mostRecentListItem == mostRecentFirstListItem)
                {
                    UpdateSwipeToRefresh(scrollingListView.IsAtTop());    
                }

                mostRecentFirstListItem = mostRecentListItem;
            }

            switch (scrollState)
            {
                case ScrollState.Idle:
                    log.Debug("OnScrollStateChanged");

                    // On idle, more cards are requested only when the user was scrolling down, the
                    // last item is visible and pages remain. The gesture must also not have been a
                    // fling, or the fling must have begun already at the end. A fling that merely
                    // carried the list to its end does not load.
                    bool endOfList = scrollingListView.LastVisiblePosition >= lastItemOnScreen;
                    // Because the handler awaits here, the flag resets below happen only after the
                    // view model answers.
                    var allPagesLoaded = await ViewModel.AllPagesLoaded(JalvaLixApp.UserContext);
                    if ((!fling || atTheListEndAlready) && isScrollingDown && endOfList && !allPagesLoaded)
                    {                  
                        // The footer stays shown until LoadCardsComplete hides it when a relevant
                        // loaded message arrives.
                        _cardsGrid.ShowFooter();
                        TaskUtility.RunAsync(InitializeLoadMoreCards);
                    }

                    isScrolling = false;
                    fling = false;

                    break;
                case ScrollState.Fling:
                    fling = true;                   
                    // Recorded at fling start so that the next idle state can still load more when
                    // the fling began with the end already visible.
                    atTheListEndAlready = scrollingListView.LastVisiblePosition >= lastItemOnScreen;
                    break;
                default:
                    break;
            }
            log.Debug("OnScrollStateChanged completed.");
        }        

        private void LoadCards()
        {
            // Marks the grid as loading before the view model is asked to load.
            _cardsGrid.OnLoadCards();
            log.Debug("Calling LoadCards on ViewModel.");
            TaskUtility.RunAsync(async () =>
            {
                await ViewModel.LoadCards(JalvaLixApp.UserContext);
            });
            
        }

        public void DisplayCards()
        {
            TaskUtility.RunAsync(async () =>
            {
                // Skips drawing if the fragment was detached before the task ran.
                if (Activity == null)
                    return;

                IsDisplayingCards = true;
                List<Card> cards = await ViewModel.GetAllCards(JalvaLixApp.UserContext);
                log.Debug("GetAllCards complete, refreshing card adapter with {0} cards.", cards.Count);
                _cardsGrid.DisplayCards(cards);

                IsDisplayingCards = false;
                // The view model sends its stop-loading messages only after the grid has been
                // given the cards.
                ViewModel.SendStopLoadingMessages();
            }); 
        }

        /// <summary>
        /// Only subclasses attach this handler, through Subscribe. A completed sync redraws from
        /// the view model without starting a new load.
        /// </summary>
        protected void HandleSyncCompleted(object sender, EventArgs e)
        {
            log.Debug("SyncCompleted event handled in {0}.", GetType().Name);
            DisplayCards();
        }

        void LoadCardsComplete(CardsLoadedMessage message)
        {
            // Each subclass filters by sender, so messages from another list's view model or
            // service are ignored.
            if (IsRelevantMessage(message))
            {
                DisplayCards();
                _cardsGrid.HideFooter();
            }
        }

        void LoadCardsError(CardsLoadErrorMessage message)
        {
            if (IsRelevantMessage(message))
                _cardsGrid.DisplayError(message.Text);
        }

        private void OnLoadingIconMessage(LoadingIconMessage<LoadingIconState> message)
        {
            log.Debug("LoadingIconMessage recieved with icon state {0} from {1}.".FormatSafely(message.Content, message.Sender.GetType().Name));

            // Accepted only when the sender's runtime type equals this fragment's type or its view
            // model's type; base or derived types do not match.
            if (message.Sender.GetType() != GetType() && message.Sender.GetType() != ViewModel.GetType())
                return;
                
            switch (message.Content)
            {
                case LoadingIconState.Start:
                    StartLoadingIcon();
                    break;
                case LoadingIconState.Stop:
                    StopLoadingIcon();
                    break;
            }
        }

        /// <summary>
        /// Disables the control, clears the grid and the refresh types, and asks the view model to
        /// refresh. Failures are routed to OnRefreshException.
        /// </summary>
        void OnSwipeToRefresh(object sender, EventArgs e)
        {
            UpdateSwipeToRefresh(false);
            InitializeTypesToRefresh();
            _cardsGrid.OnRefresh();
            _cardsGrid.OnLoadCards();
            _cardsGrid.ResetCardsAdapter();

            log.Debug("Calling RefreshCards on ViewModel.");
            TaskUtility.RunAsync(async () =>
            {
                await ViewModel.RefreshCards(JalvaLixApp.UserContext);
            }, OnRefreshException);
        }

        void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // Losing the connection disables pull-to-refresh. Regaining it enables refresh only if
            // the list is at its top.
            UpdateSwipeToRefresh(e.HasConnection);
        }

        private void UpdateSwipeToRefresh(bool enableRefresh)
        {
            // Does nothing before the view exists or after the fragment is detached. The state is
            // set on the UI thread because connectivity events and background tasks also call this
            // method.
            if (Activity == null || Refresher == null)
                return;

            Activity.RunOnUiThread(() =>
            {
                log.Debug("UpdateSwipeToRefresh starting.");
                // Passing true only permits refresh; it stays off without a connection, before the
                // list exists, or when the list is not scrolled to the top.
                Refresher.Enabled = enableRefresh && _reachabilityManager.HasConnection && _cardsGrid != null &&
                                    _cardsGrid.ListView != null && _cardsGrid.ListView.IsAtTop();
            });
        }

        private void OnRefreshException(Exception exc)
        {
            _cardsGrid.DisplayError("An error occurred while refreshing cards.");
        }

        /// <summary>
        /// Delegates to the hosting activity when it implements IClearCardsOnGrid; otherwise the
        /// refresh goes on without it.
        /// </summary>
        private void InitializeTypesToRefresh()
        {
            if (Activity == null)
                return;
            var clearable = Activity as IClearCardsOnGrid;
            if (clearable != null)
                clearable.InitializeTypesToRefresh();
        }

        private async Task InitializeLoadMoreCards()
        {
            await ViewModel.LoadMoreCards(JalvaLixApp.UserContext);
        }
    }
}
