/*
 * Shows the Connections tab for one card. The three-argument constructor supplies the card, board
 * and connected boards. After recreation the parameterless constructor is used, and the card and
 * board are read back from the user context that OnSaveInstanceState filled. OnCreateView builds a
 * fresh CardConnectionsViewModel and takes its connection count as the badge. OnResume draws the
 * current state and starts loading if the view model is not initialized; a
 * CardConnectionsLoadedMessage then draws it again. Count messages for this card update the badge
 * and the tab title. Picking a board from the list changes the figures shown, and the go-to-board
 * link switches the app to that board.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Application;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Connections tab: statistics of the cards connected to this card, for all connected boards
	/// or the one picked from the board list, and a link that opens the connected board.
	/// </summary>
	public class CardConnectionsFragment : CardDetailsFragmentBase
	{
		Card _card;
		Board _board;
		/// <summary>
		/// Only the three-argument constructor sets this, so after recreation the view model
		/// receives null here.
		/// </summary>
		List<BoardLite> _connectedBoards;
		CardConnectionsViewModel _viewModel;
		TextView _noConnectionsTextView;
		LinearLayout _contentLayout;
		TextView _boardsTextView;
		TextView _statsTextView;
		TextView _progressTextView;
		TextView _datesTextView;
		TextView _tooltipTextView;
		TextView _goToBoardTextView;
		/// <summary>
		/// The tab badge value: it starts from NumberOfConnections and then follows
		/// ConnectionsCountMessage.
		/// </summary>
		int _connectionsCount;

		/// <summary>
		/// Android recreates fragments through this constructor, leaving the card and board empty
		/// until OnCreateView reads the user context.
		/// </summary>
		public CardConnectionsFragment()
		{ }

		public CardConnectionsFragment(Card card, Board board, List<BoardLite> connectedBoards)
			: this()
		{
			_card = card;
			_board = board;
			_connectedBoards = connectedBoards;
		}

		public override string Title
		{
			get { return CardConnectionsViewModel.Title; }
		}

		public override int TabIconResourceId
		{
			// Before OnCreateView the view model is null, so the complete icon is shown.
			get { return _viewModel != null && _viewModel.ShowWarningTabIcon ? Resource.Drawable.icon_dependency_warning : Resource.Drawable.icon_dependency_complete; }
		}

		public override int BadgeCount
		{
			get { return _connectionsCount; }
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// After recreation the card and board come from the user context.
			if (savedInstanceState != null)
			{
				_card = JalvaLixApp.UserContext.Card;
				_board = JalvaLixApp.UserContext.Board;
			}
			// A new view model comes with every new view, so the Initialized check in OnResume
			// loads again for each view.
			_viewModel = new CardConnectionsViewModel(_card, _board, _connectedBoards, JalvaLixApp.UserContext);
			_connectionsCount = _viewModel.NumberOfConnections;

			var view = inflater.Inflate(Resource.Layout.CardConnections, container, false);
			_noConnectionsTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_NoConnectionsText);
			_contentLayout = view.FindViewById<LinearLayout>(Resource.Id.CardConnections_Content);
			_boardsTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_BoardsText);
			_statsTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_StatsText);
			_progressTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_ProgressText);
			_datesTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_DatesText);
			_tooltipTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_Tooltip);
			_goToBoardTextView = view.FindViewById<TextView>(Resource.Id.CardConnections_GoToBoard);
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			_messageService.Subscribe<CardConnectionsLoadedMessage>(this, OnConnectionsLoaded);
			_messageService.Subscribe<ConnectionsCountMessage>(this, OnConnectionsCountChanged);
			_boardsTextView.Click += OnBoardsTextClicked;
			_goToBoardTextView.Click += OnGoToBoardClicked;

			// Drawing before Initialize shows whatever the view model already has, then the loaded
			// message redraws with fresh data.
			Display();
			if (!_viewModel.Initialized)
				_viewModel.Initialize();
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);
			_boardsTextView.Click -= OnBoardsTextClicked;
			_goToBoardTextView.Click -= OnGoToBoardClicked;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// These are stored before base runs, ready for the recreated fragment's OnCreateView.
			JalvaLixApp.UserContext.Card = _card;
			JalvaLixApp.UserContext.Board = _board;

			base.OnSaveInstanceState(outState);
		}

		protected override void OnUserVisible()
		{
			TrackingHelper.Track(TrackingEvents.CardConnections, JalvaLixApp.UserContext);
		}

		void OnConnectionsLoaded(CardConnectionsLoadedMessage message)
		{
			Activity?.RunOnUiThread(() =>
			{
				// A failed load still redraws, so the screen shows whatever state the view model
				// is left in.
				if (!message.Success)
					Toast.MakeText(Activity, "An error occurred while loading Connections.", ToastLength.Long).Show();
				Display();
			});
		}

		void OnConnectionsCountChanged(CountMessage message)
		{
			// A count for a different card id is ignored and the badge stays as it was.
			if (message.CardId != _viewModel.Card.Id)
				return;

			_connectionsCount = message.Count;
			// The new count is published with the Connections tab and card id, so the tab title
			// can show the new badge.
			_messageService.PublishAsync(new UpdateTabTitleMessage(this, CardDetailsTab.Connections, _connectionsCount, message.CardId));
		}

		/// <summary>
		/// Without connections only the explanation is shown; the figures are read only when the
		/// card has connections.
		/// </summary>
		void Display()
		{
			// Exactly one of the explanation and the content is visible at a time.
			_noConnectionsTextView.Visibility = _viewModel.HasConnections ? ViewStates.Gone : ViewStates.Visible;
			_contentLayout.Visibility = _viewModel.HasConnections ? ViewStates.Visible : ViewStates.Gone;
			if (!_viewModel.HasConnections)
			{
				_noConnectionsTextView.Text = _viewModel.NoConnectionsText;
				return;
			}

			_boardsTextView.Text = _viewModel.ConnectedBoardsText;
			// For example, 3 cards of total size 5 give "Cards: 3\nTotal size: 5", and with
			// ShowBlockedCards and 1 blocked card, "\nBlocked: 1" is added.
			var stats = StringUtility.FormatSafely("Cards: {0}\nTotal size: {1}", _viewModel.Cards, _viewModel.TotalSize);
			if (_viewModel.ShowBlockedCards)
				stats += StringUtility.FormatSafely("\nBlocked: {0}", _viewModel.BlockedCards);
			if (_viewModel.ShowLateCards)
				stats += StringUtility.FormatSafely("\nLate: {0}", _viewModel.LateCards);
			_statsTextView.Text = stats;
			// Three lines, in this order: not started, started and finished.
			_progressTextView.Text = string.Join("\n", _viewModel.NotStartedLabel, _viewModel.StartedLabel, _viewModel.FinishedLabel);
			// Each line pairs the connected cards' date with this card's date, in four pairs of
			// arguments matching placeholders 0 to 7.
			_datesTextView.Text = StringUtility.FormatSafely(
				"Planned start: {0} (this card {1})\nPlanned finish: {2} (this card {3})\nActual start: {4} (this card {5})\nActual finish: {6} (this card {7})",
				_viewModel.ConnectedCardsEarliestPlannedStart, _viewModel.ThisCardPlannedStart,
				_viewModel.ConnectedCardsLatestPlannedFinish, _viewModel.ThisCardPlannedFinish,
				_viewModel.ConnectedCardsActualStart, _viewModel.ThisCardActualStart,
				_viewModel.ConnectedCardsActualFinish, _viewModel.ThisCardActualFinish);
			_tooltipTextView.Text = _viewModel.CardConnectionDataTooltip;
			// The tooltip is hidden when its text is null or empty.
			_tooltipTextView.Visibility = string.IsNullOrEmpty(_viewModel.CardConnectionDataTooltip) ? ViewStates.Gone : ViewStates.Visible;
			_goToBoardTextView.Visibility = _viewModel.CanTapGoToBoardLink ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// With more than one connection a list of the connected boards lets the user pick the
		/// board whose figures are shown.
		/// </summary>
		void OnBoardsTextClicked(object sender, System.EventArgs e)
		{
			if (!_viewModel.CanRespondToConnectedBoardsTap())
				return;

			TrackingHelper.Track(TrackingEvents.BoardConnections, JalvaLixApp.UserContext);
			var boardConnections = new BoardConnectionsViewModel(_viewModel.Connections);
			// Items are board titles in Connections order, so args.Which indexes that same list.
			new AlertDialog.Builder(Activity)
				.SetTitle(boardConnections.Title)
				.SetItems(boardConnections.Connections.Select(c => c.BoardTitle).ToArray(), (s, args) =>
				{
					TrackingHelper.Track(TrackingEvents.BoardConnectionTapped, JalvaLixApp.UserContext);
					// Only the chosen connection changes, and the figures are redrawn for it.
					_viewModel.SetConnection(boardConnections.Connections[args.Which]);
					Display();
				})
				.Show();
		}

		/// <summary>
		/// The connected board becomes the selected board and the board screen loads it anew.
		/// </summary>
		async void OnGoToBoardClicked(object sender, System.EventArgs e)
		{
			if (!_viewModel.CanTapGoToBoardLink)
				return;

			// The tap is reported to the view model and awaited before the board selection
			// changes.
			await _viewModel.GoToBoardTapped();
			// The connected board becomes the last board and is flagged to reinitialize, then a
			// new BoardActivity starts and this activity finishes.
			JalvaLixApp.UserContext.LastBoardId = _viewModel.GoToBoardConnection.BoardId;
			JalvaLixApp.UserContext.ReinitializeBoard = true;
			Activity.StartActivity(new Intent(Activity, typeof(BoardActivity)));
			Activity.Finish();
		}
	}
}
