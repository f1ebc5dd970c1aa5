/*
 * Runs a grid of cards: it binds a CardAdapter to the GridView in the given view, switches between
 * a loading state and the grid, and opens a card's details when the card is tapped. With a
 * SwipeRefreshLayout, loading shows as its spinner, started only after a 250 ms delay. Without
 * one, loading fades a progress container in and the grid container out. Most public methods move
 * their work onto the UI thread through the activity. The scroll position is kept as the first
 * visible index and restored after the data changes.
 */
using System;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.ViewModels;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using System.Collections.Generic;
using System.Timers;
using Android.App;
using Java.Lang;
using TinyIoC;

namespace JalvaLix.Droid.Views
{
	public class CardsGrid
	{
		private CardAdapter _cardAdapter;
		private TextView _noCardsTextView;
		/// <summary>
		/// True while the grid, rather than the loading state, is meant to be shown.
		/// </summary>
		private bool _listViewShown;
		private View _progressContainer;
		private View _listViewContainer;
		private View _footerView;
		private SwipeRefreshLayout _refresher;
		/// <summary>
		/// A one-shot timer for starting the spinner after a delay; null when no start is pending.
		/// </summary>
		private Timer _timer;

		private readonly Activity activity;
		private readonly ICardsViewModel viewModel;
		private readonly View view;
		private readonly AbsListView.IOnScrollListener scrollListener;
		private readonly IReachabilityManager _reachabilityManager;
		private readonly ILog log;

		public CardsGrid(Activity activity, View view, ICardsViewModel viewModel,
			AbsListView.IOnScrollListener scrollListener = null)
		{
			this.scrollListener = scrollListener;
			this.view = view;
			this.viewModel = viewModel;
			this.activity = activity;
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			// Null when the view has no cardsList child; InitializeListView then falls back to the
			// root view.
			ListView = view.FindViewById<GridView>(Resource.Id.cardsList);
			log = LogManager.GetLogger(GetType());
		}

		public GridView ListView { get; private set; }
		public int ListFirstVisibleIndex { get; private set; }

		private CardAdapter CardAdapter
		{
			get { return _cardAdapter; }
			set
			{
				_cardAdapter = value;
				if (ListView == null) return;

				ListView.Adapter = value;

				// Assigning a non-empty adapter while the loading state is showing switches to the
				// grid.
				if (_listViewShown || _cardAdapter == null || _cardAdapter.Count <= 0) return;
				SetListShown(true);
			}
		}

		public void InitializeListView()
		{
			if (ListView == null)
			{
				// In this fallback branch the empty-text, progress, footer and refresher views are
				// not looked up and stay null.
				var root = view;
				if (root == null)
				{
					throw new IllegalStateException("Content view not yet created");
				}
				var gridView = root as GridView;
				if (gridView != null)
				{
					ListView = gridView;
				}
			}
			else
			{
				_noCardsTextView = (TextView) view.FindViewById(Resource.Id.empty);
				if (string.IsNullOrEmpty(_noCardsTextView.Text))
				{
					_noCardsTextView.Text = Strings.NoCards;
				}
				_progressContainer = view.FindViewById(Resource.Id.progressContainer);
				_listViewContainer = view.FindViewById(Resource.Id.listContainer);
				_footerView = view.FindViewById(Resource.Id.grid_footer);
				_refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
			}

			// Setting this before the adapter is created stops the CardAdapter setter from calling
			// SetListShown, which would re-enter this method.
			_listViewShown = true;

			if (scrollListener != null)
			{
				ListView.SetOnScrollListener(scrollListener);
			}

			// The adapter is created only once; later calls only redo the view lookups and the
			// scroll listener.
			if (CardAdapter != null) return;
			CardAdapter = new CardAdapter(activity, viewModel);
            if (_progressContainer != null) {
				// SetListShown calls back into InitializeListView, which now returns here at once
				// because the adapter exists.
				SetListShown(false);
			}
		}

		public void Subscribe()
		{
			if (ListView != null)
			{
				// Each Subscribe adds the handler again, so calls must be paired with Unsubscribe.
				ListView.ItemClick += ListViewItemClick;
			}
			if (CardAdapter != null)
			{
				CardAdapter.Subscribe();
			}
		}

		public void Unsubscribe()
		{
			if (ListView != null)
			{
				ListView.ItemClick -= ListViewItemClick;
			}
			if (CardAdapter != null)
			{
				CardAdapter.Unsubscribe();
			}
		}

		public void SetListShown(bool shown)
		{
			InitializeListView();

			// Set after InitializeListView, which always resets the flag to true.
			_listViewShown = shown;
			if (shown)
			{
				if (_refresher != null)
				{
					// Cancelling a pending delayed start means a load that finishes within 250 ms
					// never shows the spinner.
					if (_timer != null)
					{
						_timer.Stop();
						_timer = null;
					}

					_refresher.Post(() =>
					{
					    _refresher.Refreshing = false;
					});
				}
				else
				{
					ShowGrid();
				}
			}
			else
			{
				if (_refresher != null)
				{
					// Only one timer is pending at a time, so repeated loading calls do not stack
					// delayed starts.
					if (_timer == null)
					{
						_timer = new Timer(250) { AutoReset = false };
						_timer.Elapsed += (sender, e) =>
						{
							_timer.Stop();
							_timer = null;

							log.Debug("Refresher.Refreshing == true");
							// Elapsed fires on a thread-pool thread, so the spinner is started
							// through Post on the UI thread.
							_refresher.Post(() =>
							{
							    _refresher.Refreshing = true;
							});
						};

						_timer.Start();
					}
				}
				else
				{
					HideGrid();
				}
			}
		}

		public void DisplayCards(List<Card> cards)
		{
			activity.RunOnUiThread(() =>
			{
				if (CardAdapter != null)
				{
					CardAdapter.UpdateDataSet(cards);
					RestoreListScrollPosition();
					SetListShown(true);
				}

				_noCardsTextView.Visibility = cards.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
			});
		}

		public void OnStartNew()
		{
			ListView.SetSelection(0);
		}

		public void OnLoadCards()
		{
			activity.RunOnUiThread(() =>
			{
				// Cards are cleared only when the activity implements IClearCardsOnGrid and asks
				// for it.
				if (ShouldClearCards && CardAdapter != null)
				{
					CardAdapter.UpdateDataSet(new List<Card>());
				}
				_noCardsTextView.Visibility = ViewStates.Gone;

				SetListShown(false);
			});
		}

		public void ResetCardsAdapter()
		{
			activity.RunOnUiThread(() =>
			{
				if (CardAdapter != null)
				{
					CardAdapter.UpdateDataSet(new List<Card>());
				}
			});
		}

		public void OnRefresh()
		{
			// An index of 0 makes RestoreListScrollPosition skip restoring.
			ListFirstVisibleIndex = 0;
		}

		public void OnActivityStop()
		{
			ListView.Adapter = null;
			// Dropping the adapter makes the next InitializeListView create a fresh one.
			CardAdapter = null;
			_listViewContainer = null;
		}

		public void SaveListScrollPosition()
		{
			if (ListView == null) return;

			ListFirstVisibleIndex = ListView.FirstVisiblePosition;
		}

		public void RestoreListScrollPosition()
		{
			// An index of 0 is treated as nothing to restore.
			if (ListFirstVisibleIndex == 0 || ListView == null) return;

			ListView.SetSelection(ListFirstVisibleIndex);

			if (_refresher != null)
			{
				_refresher.Post(() =>
				{
				    // Pull-to-refresh is enabled only when online and the grid is at its top. The
				    // check is queued so that it runs after the current UI work.
				    _refresher.Enabled = _reachabilityManager.HasConnection && ViewUtility.IsAtTop(ListView);
				});
			}
		}

		public void HideFooter()
		{
			if (_footerView != null)
			{
				activity.RunOnUiThread(() =>
				{
					_footerView.Visibility = ViewStates.Gone;
				});
			}
		}

		public void ShowFooter()
		{
			if (_footerView != null && _reachabilityManager.HasConnection)
			{
				activity.RunOnUiThread(() =>
				{
					_footerView.Visibility = ViewStates.Visible;
				});
			}
		}

		public void StartLoading()
		{
			activity.RunOnUiThread(() =>
			{
				SaveListScrollPosition();
				CardAdapter.NotifyDataSetChanged();
				// The position is saved first; the grid then moves to the last adapter item, for
				// example index 19 of 20 cards.
				ListView.SmoothScrollToPosition(CardAdapter.Count - 1);
				ListView.SetSelection(CardAdapter.Count - 1);
			});
		}

		public void StopLoading()
		{
			activity.RunOnUiThread(() =>
			{
				RestoreListScrollPosition();
				CardAdapter.NotifyDataSetChanged();
			});
		}

		public void SetNoCardsMessageText(string text)
		{
			activity.RunOnUiThread(() =>
			{
				_noCardsTextView.Text = text;
			});
		}

		public void DisplayError(string message)
		{
			activity.RunOnUiThread(() =>
			{
				// Stops loading, hides the footer, shows the grid, shows the empty text if there
				// are no cards, then shows the error as a toast.
				viewModel.SendStopLoadingMessages();
				HideFooter();
				SetListShown(true);
				_noCardsTextView.Visibility = CardAdapter.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
				Toast.MakeText(activity, message, ToastLength.Long).Show();
			});
		}

		private async void ListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var card = ListView.GetItemAtPosition(e.Position).ToNetObject<Card>();

			var reachability = _reachabilityManager;
			var isConnected = reachability.HasConnection;
			// When offline, the card opens only if the view model reports it is available offline.
			if (!isConnected && !await viewModel.IsAvailableOffline(card, JalvaLixApp.UserContext))
			{
				return;
			}

			// A card with Id 0 does not open.
			if (card.Id == 0) return;

			viewModel.SendStopLoadingMessages();
			// Makes the window ignore touches so no further taps are handled while the details
			// screen opens; the flag is not cleared here.
			activity.Window.AddFlags(WindowManagerFlags.NotTouchable);
			// The caller kind depends on the activity type: TasksActivity gives Tasks, and every
			// other activity gives MyCards.
			var detailsCaller = activity.GetType() == typeof(TasksActivity)
				? CardDetailsCaller.Tasks
				: CardDetailsCaller.MyCards;
			ActivityUtility.GoToCard(activity, detailsCaller, card.BoardId, card.Id);
		}

		private void HideGrid()
		{
			_progressContainer.StartAnimation(AnimationUtils.LoadAnimation(activity,
				Android.Resource.Animation.FadeIn));
			_listViewContainer.StartAnimation(AnimationUtils.LoadAnimation(activity,
				Android.Resource.Animation.FadeOut));
			_progressContainer.Visibility = ViewStates.Visible;
			_listViewContainer.Visibility = ViewStates.Gone;
		}

		private void ShowGrid()
		{
			// The fades play only when moving from the loading state to the grid, so repeated
			// calls do not replay them.
			if (_progressContainer.Visibility == ViewStates.Visible && _listViewContainer.Visibility == ViewStates.Gone)
			{
				_progressContainer.StartAnimation(AnimationUtils.LoadAnimation(activity, Android.Resource.Animation.FadeOut));
				_listViewContainer.StartAnimation(AnimationUtils.LoadAnimation(activity, Android.Resource.Animation.FadeIn));
			}

			_progressContainer.Visibility = ViewStates.Gone;
			_listViewContainer.Visibility = ViewStates.Visible;
		}

		private bool ShouldClearCards
		{
			get
			{
				// Activities that do not implement IClearCardsOnGrid never clear cards before a
				// load.
				var clearState = activity as IClearCardsOnGrid;
				if (clearState != null)
				{
					return clearState.ShouldClearCards;
				}
				return false;
			}
		}
	}
}
