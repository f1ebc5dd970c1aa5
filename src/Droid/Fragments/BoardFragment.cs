using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Utility;
using JalvaLix.Droid.Views;
using TinyIoC;
using Fragment = Android.Support.V4.App.Fragment;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Hosts the board: a zoomable BoardView rebuilt whenever the board loads, the move card panel,
	/// the reload button and the return-to-board bar. The activity calls Ready once it has chosen
	/// the board; messages are handled from then until the fragment pauses.
	/// </summary>
	public class BoardFragment : Fragment
	{
		private const int WipOverrideRequestCode = 0;
		private static readonly ILog log = LogManager.GetLogger(typeof(BoardFragment));
		private readonly BoardViewModel _viewModel;
		private readonly IMessageService _messageService;
		private FrameLayout _boardContainer;
		private ZoomableView _zoomableView;
		private BoardView _boardView;
		private Bundle _zoomBundle;
		private MoveCardPanel _moveCardPanel;
		private ReloadButton _reloadButton;
		private LinearLayout _returnBar;
		private TextView _returnTextView;
		private TextView _returnCancelView;

		public BoardFragment(BoardViewModel viewModel)
		{
			_viewModel = viewModel;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		public bool IsReady { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.board_view_fragment, container, false);
			_boardContainer = view.FindViewById<FrameLayout>(Resource.Id.board_container);
			_reloadButton = view.FindViewById<ReloadButton>(Resource.Id.board_reloadButton);
			_returnBar = view.FindViewById<LinearLayout>(Resource.Id.board_returnBar);
			_returnTextView = view.FindViewById<TextView>(Resource.Id.board_returnText);
			_returnCancelView = view.FindViewById<TextView>(Resource.Id.board_returnCancel);

			var moveCardPanelContainer = view.FindViewById<FrameLayout>(Resource.Id.board_moveCardPanelContainer);
			_moveCardPanel = (MoveCardPanel)inflater.Inflate(Resource.Layout.MoveCardPanel, moveCardPanelContainer, false);
			moveCardPanelContainer.AddView(_moveCardPanel);
			_moveCardPanel.Initialize(_viewModel);

			// A new view starts without a board view; a board that is already loaded is shown again.
			_zoomableView = null;
			_boardView = null;
			if (_viewModel.IsInitialized)
				ShowBoard(true);

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Opening a card or the add-card screen blocked touches until the board is back.
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			_reloadButton.Click += OnReloadClicked;
			_returnTextView.Click += OnReturnClicked;
			_returnCancelView.Click += OnReturnCanceled;
			UpdateReturnBar();
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);
			_moveCardPanel.RemoveEventHandlers();
			_boardView?.Unsubscribe();
			_reloadButton.Click -= OnReloadClicked;
			_returnTextView.Click -= OnReturnClicked;
			_returnCancelView.Click -= OnReturnCanceled;
			if (_zoomableView != null)
				_zoomBundle = _zoomableView.SaveBundle();
		}

		/// <summary>
		/// Starts handling board messages and loads the selected board. The move panel subscribes
		/// before the board view, so it has the pressed card before a move starts.
		/// </summary>
		public void Ready()
		{
			if (!IsReady || View == null)
				return;

			_messageService.Subscribe<BoardLoadedMessage>(this, OnBoardLoaded);
			_messageService.Subscribe<MoveCardMessage>(this, OnMoveCard);
			_messageService.Subscribe<LaneToggleMessage>(this, OnLaneToggle);
			_messageService.Subscribe<MoveCardInProgressMessage>(this, OnMoveCardInProgress);
			_messageService.Subscribe<ShowReloadButtonMessage<bool>>(this, OnShowReloadButton);
			_messageService.Subscribe<ArchiveLoadedMessage>(this, OnArchiveLoaded);
			_messageService.Subscribe<ReturnToBoardMessage>(this, OnReturnToBoard);
			_messageService.Subscribe<UnauthorizedAccessMessage>(this, OnUnauthorizedAccess);
			_moveCardPanel.AddEventHandlers();
			_boardView?.Subscribe();

			// With no board selected the old board must not stay on screen.
			if (_viewModel.ShouldInvalidateBoardView)
				RemoveBoard();

			_viewModel.Initialize();
		}

		private void RunOnUiThread(Action action)
		{
			Activity?.RunOnUiThread(action);
		}

		private void RemoveBoard()
		{
			if (_zoomableView == null)
				return;

			ViewUtility.RemoveEventHandlers(_boardView, true);
			_boardContainer.RemoveView(_zoomableView);
			_zoomableView = null;
			_boardView = null;
		}

		/// <summary>
		/// Builds a new board view for the loaded board; the zoom and position are kept unless a
		/// different board was selected.
		/// </summary>
		private void ShowBoard(bool keepZoom)
		{
			if (_zoomableView != null)
				_zoomBundle = keepZoom ? _zoomableView.SaveBundle() : null;
			else if (!keepZoom)
				_zoomBundle = null;
			RemoveBoard();

			_zoomableView = new ZoomableView(Activity, _zoomBundle);
			_boardView = new BoardView(Activity, _viewModel);
			_zoomableView.AddView(_boardView);
			_boardContainer.AddView(_zoomableView);

			// A reload ends a move that was being chosen.
			if (!_viewModel.MoveCardInProgress)
				_moveCardPanel.Hide();
		}

		private void UpdateReturnBar()
		{
			_returnBar.Visibility = _viewModel.ShowReturnToBoardBar ? ViewStates.Visible : ViewStates.Gone;
			_returnTextView.Text = _viewModel.ReturnToBoardText;
		}

		private void OnBoardLoaded(BoardLoadedMessage message)
		{
			RunOnUiThread(() =>
			{
				ShowBoard(!message.NewBoardSelected);
				UpdateReturnBar();
				OpenDeepLinkedCard();
			});
		}

		/// <summary>
		/// A card deep link opens the board first; the card is opened once, after the board loads.
		/// </summary>
		private void OpenDeepLinkedCard()
		{
			var cardId = Activity.Intent.GetLongExtra(Intents.CardId, 0);
			if (cardId == 0)
				return;

			Activity.Intent.RemoveExtra(Intents.CardId);
			ActivityUtility.GoToCard(Activity, CardDetailsCaller.Board, _viewModel.Board.Id, cardId, true);
		}

		/// <summary>
		/// A cancelled move only redraws. A real move is applied to the cached board at once and the
		/// lanes are redrawn; over the WIP limit the user is asked for a reason first, and the
		/// activity's result either finishes the move or reverts it when the board reloads.
		/// </summary>
		private void OnMoveCard(MoveCardMessage message)
		{
			RunOnUiThread(() => _moveCardPanel.Hide());

			if (message.State.CardId == 0)
			{
				RunOnUiThread(() => _boardView?.RespondToCardMove(message.State));
				return;
			}

			var withinWipLimits = _viewModel.DidMoveWithinWipLimits(message);
			TaskUtility.RunAsync(async () =>
			{
				await _viewModel.UpdateBoardAfterMove(withinWipLimits);
				RunOnUiThread(() =>
				{
					_boardView?.RespondToCardMove(message.State);
					_zoomableView?.ContentChanged();
				});

				if (withinWipLimits)
				{
					_viewModel.BoardMoveCompleted(true);
					return;
				}

				var intent = new Intent(Activity, typeof(WipOverrideActivity));
				intent.PutExtra("cardSaveType", CardSaveType.Board.ToJsonOrEmptyString());
				RunOnUiThread(() => Activity.StartActivityForResult(intent, WipOverrideRequestCode));
			}, OnMoveCardError);
		}

		private void OnMoveCardError(Exception exc)
		{
			log.Error(exc);
			_viewModel.BoardMoveCompleted(false);
			RunOnUiThread(() => Toast.MakeText(Activity, Strings.MoveCardFailedMessage, ToastLength.Long).Show());
		}

		/// <summary>
		/// Only the backlog and the archive collapse; the board view knows them as the Ready and
		/// Completed lanes. Opening an archive whose cards are not loaded yet loads them.
		/// </summary>
		private void OnLaneToggle(LaneToggleMessage message)
		{
			_viewModel.LaneToggled(message.LaneId);
			var laneType = _viewModel.GetLaneType(message.LaneId);
			RunOnUiThread(() =>
			{
				_boardView?.ToggleLaneCollapse(Activity, laneType == LaneType.Backlog ? LaneType.Ready : laneType == LaneType.Archive ? LaneType.Completed : laneType, _viewModel, message.Collapse);
				_zoomableView?.ContentChanged();
			});

			if (laneType == LaneType.Archive && !message.Collapse && !_viewModel.IsArchiveLoaded)
				_viewModel.LoadArchive();
		}

		/// <summary>
		/// The archive view models were rebuilt with their cards, so the archive is redrawn as it is.
		/// </summary>
		private void OnArchiveLoaded(ArchiveLoadedMessage message)
		{
			RunOnUiThread(() =>
			{
				_boardView?.ToggleLaneCollapse(Activity, LaneType.Completed, _viewModel, !_viewModel.IsArchiveOpen);
				_zoomableView?.ContentChanged();
			});
		}

		private void OnMoveCardInProgress(MoveCardInProgressMessage message)
		{
			RunOnUiThread(() =>
			{
				if (message.IsInProgress)
					_moveCardPanel.Show();
				else
					_moveCardPanel.Hide();
			});
		}

		private void OnShowReloadButton(ShowReloadButtonMessage<bool> message)
		{
			RunOnUiThread(() => _reloadButton.Visibility = message.Content ? ViewStates.Visible : ViewStates.Gone);
		}

		/// <summary>
		/// A board remembered from an earlier session is only loaded on request; making it the
		/// current selection lets the load go ahead.
		/// </summary>
		private void OnReloadClicked(object sender, EventArgs e)
		{
			TrackingHelper.Track(TrackingEvents.ReloadBoard, JalvaLixApp.UserContext);
			JalvaLixApp.UserContext.LastBoardId = _viewModel.BoardLite.Id;
			_viewModel.Initialize();
		}

		private void OnReturnClicked(object sender, EventArgs e)
		{
			_viewModel.ReturnToBoard();
		}

		private void OnReturnCanceled(object sender, EventArgs e)
		{
			_viewModel.ReturnToBoardCanceled();
		}

		/// <summary>
		/// Returning makes the previous board the selected one and loads it.
		/// </summary>
		private void OnReturnToBoard(ReturnToBoardMessage message)
		{
			RunOnUiThread(UpdateReturnBar);
			if (message.ReturnToBoardAction != ReturnToBoardAction.Return)
				return;

			JalvaLixApp.UserContext.LastBoardId = message.BoardId;
			JalvaLixApp.UserContext.ReinitializeBoard = true;
			TaskUtility.RunAsync(async () =>
			{
				await _viewModel.SetBoardSelection();
				await _viewModel.InitalizeBoardLite();
				_viewModel.Initialize();
			}, exc => log.Error(exc));
		}

		private void OnUnauthorizedAccess(UnauthorizedAccessMessage message)
		{
			AlertUtility.ShowAlert(new WeakReference<Activity>(Activity), message.Text);
		}
	}
}
