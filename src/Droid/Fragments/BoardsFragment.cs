/*
 * Shows a list of boards from a view model, split into a "recent" section when one exists and an
 * "all" section, and filtered by search text. OnCreateView builds the adapter and finds the views.
 * OnResume hooks connection, search-text and swipe-to-refresh handlers and starts a load, and
 * OnPause removes those handlers, so the two calls must stay paired. Loading awaits the view model
 * off the UI thread, then marshals list, empty-state and overlay updates back with RunOnUiThread.
 * A tapped board either opens an add-card fragment or records the choice and closes the activity,
 * depending on the view model's runtime type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using TinyIoC;
using AndroidTask = System.Threading.Tasks.Task;
using Orientation = Android.Content.Res.Orientation;

namespace JalvaLix.Droid.Fragments
{
    /// <summary>
    /// The generic view model type does not fix the tap behaviour on its own: ListViewItemClick
    /// checks whether the instance is an AddCardBoardsViewModel or a BoardsViewModel.
    /// </summary>
    public class BoardsFragment<T> : Fragment, AbsListView.IOnScrollListener, IRefreshable where T : BoardsViewModelBase
    {
        private ListView _listView;
        private TextView _textView;
        private TextView _offlineIndicatorTextView;
        private SectionedListAdapter<ISectionedListItem> _adapter;
        private LinearLayout _textViewLayout;
        private View _view;
        private SwipeRefreshLayout _refresher;
        /// <summary>
        /// Holds the first visible row seen at the previous scroll-state change, so
        /// OnScrollStateChanged can tell the scroll direction. It starts at 0.
        /// </summary>
        private int mostRecentFirstListItem;

        private readonly ILog log;
        private readonly IMessageService _messageService;
        private readonly ILocalStorageService _localStorageService;
        private readonly IReachabilityManager _reachabilityManager;
        private readonly T _viewModel;

        /// <summary>
        /// Set only when the host activity is an AddCardActivity, otherwise null. The search bar is
        /// shown or hidden only in that case.
        /// </summary>
        private AddCardActivity _addCardActivity;
        /// <summary>
        /// Holds the last search text received. It is reapplied in ShowBoards so a reload keeps the
        /// current filter, and it is null until the first message arrives.
        /// </summary>
        private string _latestSearchText;
        
        public BoardsFragment(T viewModel)
        {
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
            _localStorageService = TinyIoCContainer.Current.Resolve<ILocalStorageService>();

            _viewModel = viewModel;
            log = LogManager.GetLogger(GetType());
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Needed so that OnCreateOptionsMenu is called, where the menu is emptied.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.BoardsFragment, container, false);

            // The adapter's row factory reuses the passed view when it is non-null and inflates
            // only otherwise, choosing the header layout or the item layout by IsHeader.
            _adapter = new SectionedListAdapter<ISectionedListItem>(Activity, (view, viewGroup, listItem) =>
            {
                if (view == null)
                {
                    var id = listItem.IsHeader ? Resource.Layout.TextSectionHeader : Resource.Layout.ImageTextValueListItemLayout;
                    view = inflater.Inflate(id, viewGroup, false);
                }
                if (listItem.IsHeader)
                {
                    var headerItem = (GroupHeaderItem)listItem;
                    var text = (TextView)view.FindViewById(Resource.Id.BoardsFragment_HeaderText);
                    text.Text = headerItem.HeaderTitle;
                    var clearGroupButton = view.FindViewById<Button>(Resource.Id.BoardsFragment_HeaderButton);
                    // Recycled header views keep the handlers from earlier binds. Removing first
                    // means a tap runs OnClearClicked once, not once per rebind.
                    clearGroupButton.Click -= OnClearClicked;

                    // Only the recent-boards header, matched by its title string, shows the clear
                    // button.
                    if (headerItem.HeaderTitle == Strings.RecentBoards)
                    {
                        clearGroupButton.Text = Strings.MultiplicationX;
                        clearGroupButton.Visibility = ViewStates.Visible;
                        clearGroupButton.Click += OnClearClicked;

                        var clearGroupButtonParent = clearGroupButton.Parent as LinearLayout;
                        Throw.IfNull(() => clearGroupButtonParent);
                        // Posting defers the hit-rect read until after layout, when the button has
                        // bounds. The touch area then grows by the converted 25 on every side, so
                        // if that converts to 50 pixels, a 40×40 button gets a 140×140 target.
                        clearGroupButtonParent.Post(delegate
                        {
                            var hitRect = new Android.Graphics.Rect();
                            clearGroupButton.GetHitRect(hitRect);
                            var heightPlusPadding = clearGroupButton.ConvertToDIPs(25);
                            hitRect.Top -= heightPlusPadding;
                            hitRect.Left -= heightPlusPadding;
                            hitRect.Bottom += heightPlusPadding;
                            hitRect.Right += heightPlusPadding;
                            clearGroupButtonParent.TouchDelegate = new TouchDelegate(hitRect, clearGroupButton);
                        });
                    }
                    else
                    {
                        clearGroupButton.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    // Non-header rows are treated as BoardLiteViewModel.
                    var item = listItem as BoardLiteViewModel;
                    var title = (TextView)view.FindViewById(Resource.Id.ListItem_Title);
                    title.Text = item.Title;
                    var value = view.FindViewById<TextView>(Resource.Id.ListItem_Value);
                    // The description line collapses when the description is blank, so rows
                    // without one stay single-line.
                    if (!String.IsNullOrWhiteSpace(item.Description))
                    {
                        value.Visibility = ViewStates.Visible;
                        value.Text = item.Description;
                    }
                    else
                    {
                        value.Visibility = ViewStates.Gone;
                        value.Text = String.Empty;
                    }

                    // Enabled boards get the alert colour on their titles, and disabled ones the
                    // de-emphasised colour.
                    var colorId = listItem.IsEnabled
                        ? Resource.Color.letterhead_alert
                        : Resource.Color.deemphasized_text;
                    var color = ColorUtility.GetColor(Activity, colorId);
                    title.SetTextColor(color);
                }

                return view;
            });
            _textViewLayout = _view.FindViewById<LinearLayout>(Resource.Id.BoardsFragment_TextViewLayout);
            _textView = _view.FindViewById<TextView>(Resource.Id.BoardsFragment_TextView);
            // Keeps the empty-state text drawn above the list.
            _textView.BringToFront();
            _listView = _view.FindViewById<ListView>(Resource.Id.BoardsFragment_ListView);
            _offlineIndicatorTextView = _view.FindViewById<TextView>(Resource.Id.OfflineIndicatorTextView);
            
            _listView.Adapter = _adapter;
            _listView.ItemClick += ListViewItemClick;
            // Scroll-state changes from the list decide whether swipe-to-refresh is enabled.
            _listView.SetOnScrollListener(this);

            _refresher = _view.FindViewById<SwipeRefreshLayout>(Resource.Id.BoardsFragment_SwipeRefreshLayout);
            _refresher.SetColorSchemeResources(Android.Resource.Color.Black);

            _addCardActivity = Activity as AddCardActivity;

            return _view;
        }

        public override void OnResume()
        {
            base.OnResume();
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
            // Undoes the NotTouchable flag that ListViewItemClick sets, so the window takes
            // touches again after returning.
            Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
            // Starts the loading overlay. It is stopped at the end of LoadBoards or in
            // OnLoadBoardsError.
            _messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
            _messageService.Subscribe<SearchTextChangedMessage>(this, SearchTextChangedMessageReceived);

            if (_addCardActivity != null)
            {
                _addCardActivity.ShowSearchBar();
            }

            Activity.RunOnUiThread(() =>
            {
                _offlineIndicatorTextView.Visibility = _reachabilityManager.HasConnection ? ViewStates.Gone : ViewStates.Visible;
            });

            _refresher.Refresh += OnSwipeToRefresh;
            // Connection state sets the initial refresh gesture, and UpdateSwipeToRefresh also
            // requires the list to be at its top.
            UpdateSwipeToRefresh(_reachabilityManager.HasConnection);

            TaskUtility.RunAsync(
                async () =>
                {
                    await LoadBoards();
                },
                OnLoadBoardsError
            );
        }

        public override void OnPause()
        {
            base.OnPause();
            // Removes exactly what OnResume added. Each resume adds the handlers again, so without
            // this they would pile up and fire several times.
            _refresher.Refresh -= OnSwipeToRefresh;
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            _messageService.Unsubscribe(this);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Empties the menu, so this fragment shows no menu items.
            menu.Clear();
        }

        /// <summary>
        /// Required by the interface. Direction tracking happens in OnScrollStateChanged instead.
        /// </summary>
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {

        }

        /// <summary>
        /// Compares the current first visible row with the stored one. For example, moving from row
        /// 3 to row 5 counts as scrolling down and disables refresh. Moving from 5 to 2, or staying
        /// put, enables refresh only if the list is at its top.
        /// </summary>
        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
            var curFirstVisibleItem = _listView.FirstVisiblePosition;
            if (curFirstVisibleItem > mostRecentFirstListItem)
            {
                //listview scrolling down
                UpdateSwipeToRefresh(false);
            }
            else if (curFirstVisibleItem < mostRecentFirstListItem)
            {
                //listview scrolling up
                UpdateSwipeToRefresh(_listView.IsAtTop());
            }
            else if (curFirstVisibleItem == mostRecentFirstListItem)
            {
                UpdateSwipeToRefresh(_listView.IsAtTop());
            }

            // Saved for the next comparison.
            mostRecentFirstListItem = curFirstVisibleItem;
        }

        /// <summary>
        /// Does nothing when detached or offline. Otherwise it clears the sections on the UI
        /// thread, then in the background removes the stored lite boards for the current user
        /// context and reloads them.
        /// </summary>
        public void Refresh()
        {
            if (Activity == null)
                return;
            if (_reachabilityManager.HasConnection)
            {
                Activity.RunOnUiThread(() => { _adapter.ResetSections(); });

                log.Debug("Calling Refresh on BoardsFragment.");
                TaskUtility.RunAsync(
                    async () =>
                    {
                        _localStorageService.RemoveBoardsLite(new ActionContext(JalvaLixApp.UserContext));
                        await LoadBoards();
                    },
                    OnLoadBoardsError
                );
            }
        }

        /// <summary>
        /// Awaits the view model's load, then updates the UI only if the fragment is still attached
        /// to an activity.
        /// </summary>
        private async AndroidTask LoadBoards()
        {
            await _viewModel.LoadBoards();
            Activity?.RunOnUiThread(() =>
            {
                ShowBoards();
                UpdateEmptyView();
                _messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
            });
        }

        /// <summary>
        /// Rebuilds every section from scratch. The recent section is added only when it has items,
        /// while the all-boards section is always added, even when empty.
        /// </summary>
        private void UpdateAdapter()
        {
            _adapter.ResetSections();
            var boardItemList = _viewModel.RecentBoards.Cast<ISectionedListItem>().ToList();
            var allBoardItemList = _viewModel.BoardLiteViewModels.Cast<ISectionedListItem>().ToList();

            if (boardItemList.Any())
            {
                _adapter.AddSection(new GroupHeaderItem(Strings.RecentBoards), boardItemList);
            }
            
            _adapter.AddSection(new GroupHeaderItem(Strings.AllBoards), allBoardItemList);
        }

        private void ShowBoards()
        {
            UpdateAdapter();
            // The list is hidden only when both collections are empty.
            _listView.Visibility = _viewModel.BoardLiteViewModels.Count > 0 || _viewModel.RecentBoards.Count > 0
                ? ViewStates.Visible
                : ViewStates.Gone;
            // Reapplies the stored search text so new data is filtered the same way as before the
            // reload.
            _adapter.Filter.InvokeFilter(new Java.Lang.String(_latestSearchText));
        }

        private void UpdateEmptyView()
        {
            // The empty-state text and its layout show only when the list reports zero rows. The
            // refresh spinner is stopped by a post so it runs after the current layout pass.
            var visibility = _listView.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            _textView.Visibility = visibility;
            _textViewLayout.Visibility = visibility;
            _refresher.Post(() => { _refresher.Refreshing = false; });
        }

        /// <summary>
        /// Ends the same spinner and overlay as a successful load, then shows a toast. It does
        /// nothing if the fragment is detached.
        /// </summary>
        private void OnLoadBoardsError(Exception exc)
        {
            if (Activity == null)
                return;
            Activity.RunOnUiThread(() =>
            {
                _refresher.Post(() => { _refresher.Refreshing = false; });
                
                _messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));

                Toast.MakeText(Activity, "An error occurred while retrieving the list of Boards.", ToastLength.Long).Show();
            });
        }

        private void ListViewItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Activity == null || _listView == null)
            {
                return;
            }

            // Converts the row at the tapped position into a BoardLiteViewModel.
            var item = _listView.GetItemAtPosition(e.Position).ToNetObject<BoardLiteViewModel>();

            _listView.ClearChoices();
            _listView.RequestLayout();

            // Blocks further touches while the transition runs. OnResume clears the flag.
            Activity.Window.AddFlags(WindowManagerFlags.NotTouchable);

            // A selection is tracked as filtered only when search text is present.
            if (!String.IsNullOrEmpty(_latestSearchText))
            {
                JalvaLix.Core.Tracking.TrackingHelper.Track(JalvaLix.Core.Tracking.TrackingEvents.BoardsFiltered, JalvaLixApp.UserContext);
            }

            var boardsVm = _viewModel as BoardsViewModel;
            // The view model is told about the tap before either branch runs.
            _viewModel.BoardTapped(item);
            // In the add-card flow, the container's content is replaced by an AddCardFragment for
            // the chosen board. The transaction is put on the back stack under the fragment type's
            // name, so back returns here.
            if (_viewModel is AddCardBoardsViewModel)
            {
                if (_addCardActivity != null)
                {
                    _addCardActivity.HideSearchBar();
                }

                var tag = typeof(AddCardFragment).ToString();
                var fm = Activity.SupportFragmentManager;
                var fragmentTransaction = fm.BeginTransaction();
                fragmentTransaction.SetCustomAnimations(Resource.Animation.slide_left_to_right_in, Resource.Animation.slide_left_to_right_out, Resource.Animation.slide_right_to_left_in, Resource.Animation.slide_right_to_left_out);
                fragmentTransaction.Replace(Resource.Id.AddCardActivity_Container, new AddCardFragment(item.BoardLite), tag).AddToBackStack(tag);
                fragmentTransaction.Commit();
            }
            else if (boardsVm != null)
            {
                Throw.IfNull(() => JalvaLixApp.UserContext);
                JalvaLixApp.UserContext.LastBoardId = item.Id;
                JalvaLixApp.UserContext.ReinitializeBoard = true;
                Activity.Finish();
                Activity.OverridePendingTransition(Resource.Animation.SlideUpIn, Resource.Animation.SlideUpOut);
            }
        }

        /// <summary>
        /// Refresh is enabled only when the caller's flag, a present list, the list being at its
        /// top and a live connection all hold. The update is marshalled to the UI thread.
        /// </summary>
        private void UpdateSwipeToRefresh(bool enableRefresh)
        {
            if (Activity == null)
                return;
            Activity.RunOnUiThread(() =>
            {
                log.Debug("UpdateSwipeToRefresh starting.");
                _refresher.Enabled = enableRefresh && _listView != null && _listView.IsAtTop() && _reachabilityManager.HasConnection;
                log.Debug("UpdateSwipeToRefresh completed.");
            });
        }

        /// <summary>
        /// Toggles the offline indicator, awaits the view model's offline-status update, then
        /// rebuilds the sections and re-evaluates swipe-to-refresh for the new state.
        /// </summary>
        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (Activity == null)
                return;
            Activity.RunOnUiThread(async () =>
            {
                _offlineIndicatorTextView.Visibility = e.HasConnection ? ViewStates.Gone : ViewStates.Visible;

                await _viewModel.UpdateOfflineStatus();

                UpdateAdapter();
                UpdateSwipeToRefresh(e.HasConnection);
            });
        }

        private void OnSwipeToRefresh(object sender, EventArgs e)
        {
            // Runs Refresh through TaskUtility rather than on the event's own call.
            TaskUtility.Run(Refresh);
        }

        /// <summary>
        /// Stores the new text and filters the adapter currently attached to the list. A null
        /// message leaves both unchanged.
        /// </summary>
        private void SearchTextChangedMessageReceived(SearchTextChangedMessage message)
        {
            Activity.RunOnUiThread(() =>
            {
                if (message != null)
                {
                    _latestSearchText = message.SearchText;

                    var adapter = _listView.Adapter as SectionedListAdapter<ISectionedListItem>;
                    adapter.Filter.InvokeFilter(new Java.Lang.String(_latestSearchText));
                }
            });
        }

        /// <summary>
        /// Clears the recent boards in the view model, then reloads, which drops the recent section
        /// because it is now empty.
        /// </summary>
        private async void OnClearClicked(object sender, EventArgs e)
        {
            await _viewModel.ClearRecentBoards();
            TaskUtility.RunAsync(LoadBoards, OnLoadBoardsError);
        }
    }
}
