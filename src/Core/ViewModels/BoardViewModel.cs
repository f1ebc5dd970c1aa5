/*
 * Drives the display of one board. It tracks which board is selected, loads that board through the
 * board services on a background task, builds lane view models for the backlog, the top-level
 * lanes and the archive, and combines their measurements into one board size. Card moves are held
 * in a MoveCardStateManager: a long press selects a card, MoveCard picks the destination and calls
 * the move service, and UpdateBoardAfterMove, BoardMoveCompleted, RevertMove or CancelMove settle
 * the result. Progress is reported by publishing messages, and AllowBoardSelection is cleared
 * while a load or move runs. A pending revert or WIP comment survives Initialize and
 * ResetBoardSelection, so LoadBoard can apply it before it fetches the board.
 */
namespace JalvaLix.Core.ViewModels
{
	using ApplicationServices;
	using Domain;
	using Exceptions;
	using Interfaces;
	using Messages;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Threading.Tasks;
	using TinyIoC;
	using Tracking;
	using Utility;

	public class BoardViewModel : ObservableBase
	{
		readonly UserContext _userContext;
		readonly IMessageService _messageService;
		readonly IBoardService _boardService;
		readonly IBoardsLiteService _boardLiteService;
		readonly IMoveCardService _moveCardService;
		readonly IReachabilityManager _reachabilityManager;
		readonly ISettingsService _settingsService;
		readonly ISecurityService _securityService;
		readonly ISessionStateManager _sessionStateManager;
		/// <summary>
		/// Passed to every lane view model. Only the constructors that take cardSpacing set it, so
		/// a model built from a Board keeps 0.
		/// </summary>
		readonly int _cardSpacing;

		string _title;
		bool _isBackLogOpen;
		bool _isArchiveOpen;
		long _boardId;
		List<LaneViewModel> _topLevelLaneViewModels;
		BackLogLaneViewModel _backLogLaneViewModel;
		ArchiveLaneViewModel _archiveLaneViewModel;
		/// <summary>
		/// Set by ShowBoardsListRequested and never cleared here. It feeds
		/// ShouldInvalidateBoardView and ShouldShowBoardsList.
		/// </summary>
		bool _boardsListWasRequested;
		/// <summary>
		/// Set just before LoadBoard fetches the board and cleared when the selected board id
		/// changes. CanRefresh stays false until a load has been requested.
		/// </summary>
		bool _loadBoardRequested;
		/// <summary>
		/// Replaced as a whole by Restore, which seeds it with a saved MoveCardState.
		/// </summary>
		MoveCardStateManager _moveCardManager;

		/// <summary>
		/// Setting BoardLite here means LoadBoard skips InitalizeBoardLite, and the title is known
		/// before any load.
		/// </summary>
		public BoardViewModel(BoardLite boardLite, UserContext userContext, int cardSpacing) : this(boardLite.Id, userContext, cardSpacing)
		{
			BoardLite = boardLite;
			Title = boardLite.Title;
		}

		/// <summary>
		/// Measures at once because the board is already loaded. _cardSpacing stays 0 on this path.
		/// </summary>
		public BoardViewModel(Board board, UserContext userContext) : this(userContext)
		{
			Board = board;
			_boardId = board.Id;
			Measure();
		}

		public BoardViewModel(long boardId, UserContext userContext, int cardSpacing) : this(userContext)
		{
			_boardId = boardId;
			_cardSpacing = cardSpacing;
		}

		/// <summary>
		/// Every service comes from the TinyIoC container, so they must be registered before any
		/// BoardViewModel is built. Title shows Strings.BoardsTitle until a board lite supplies
		/// one.
		/// </summary>
		BoardViewModel(UserContext userContext)
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
			_boardService = TinyIoCContainer.Current.Resolve<IBoardService>();
			_boardLiteService = TinyIoCContainer.Current.Resolve<IBoardsLiteService>();
			_moveCardService = TinyIoCContainer.Current.Resolve<IMoveCardService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_securityService = TinyIoCContainer.Current.Resolve<ISecurityService>();
			_sessionStateManager = TinyIoCContainer.Current.Resolve<ISessionStateManager>();

			_userContext = userContext;
			Title = Strings.BoardsTitle;
			AllowBoardSelection = true;
			_moveCardManager = new MoveCardStateManager();
		}

		public bool IsInitializing { get; private set; }
		public bool RevertMovePending { get; set; }
		public string MoveWithWipComment { get; set; }

		public bool IsInitialized
		{
			get { return (null != Board); }
		}

		public bool IsBackLogOpen
		{
			get { return _isBackLogOpen; }
			set
			{
				_isBackLogOpen = value;
				// Reading BackLogViewModel builds the lane model from Board if needed. Measure
				// then recomputes MeasuredSize for the new open state.
				BackLogViewModel.IsOpen = value;
				Measure();
			}
		}

		public bool IsArchiveOpen
		{
			get { return _isArchiveOpen; }
			set
			{
				_isArchiveOpen = value;
				ArchiveViewModel.IsOpen = value;
				Measure();
			}
		}

		public bool IsArchiveLoaded { get { return _boardService.IsArchiveLoaded(Board, _userContext.ToActionContext()); } }

		public bool CanMoveCard { get { return (_reachabilityManager.HasConnection && _securityService.HasPermission(_userContext.User, BoardAction.MoveCard, Board)); } }

		/// <summary>
		/// Stays Size.Empty until Measure runs with a loaded board.
		/// </summary>
		Size _measuredSize = Size.Empty;

		public Size MeasuredSize
		{
			get { return _measuredSize; }
		}

		public string Title
		{
			get { return _title; }
			set { SetField(ref _title, value); }
		}

		public bool UseTitleAccentColor { get { return !HasBoardSelection; } }

		public bool CanRefresh
		{
			get
			{
				// Refresh needs a connection, no load in progress, a real board lite, a load that
				// was already requested, and no card picked up for a move.
				return (_reachabilityManager.HasConnection &&
						!IsInitializing &&
						!ReferenceEquals(BoardLite, BoardLite.Empty) &&
						_loadBoardRequested &&
						!HasCardSelectedForMove);
			}
		}

		public BoardLite BoardLite { get; private set; }

		public Board Board { get; private set; }

		public bool AllowBoardSelection { get; private set; }

		public bool HasBoardSelection
		{
			// Either a nonzero id or a non-empty board lite counts as a selection, so a model
			// built only from a BoardLite is selected even before its id is used.
			get { return ((0 != _boardId) || (!ReferenceEquals(BoardLite, BoardLite.Empty))); }
		}

		public bool ShouldInvalidateBoardView
		{
			get { return (!HasBoardSelection && !_boardsListWasRequested); }
		}

		public bool RequiresRefresh { get; set; }

		public bool MoveCardInProgress { get { return _moveCardManager.MoveInProgress; } }

		public bool HasCardSelectedForMove { get { return _moveCardManager.IsCardSelected; } }

		public MoveCardState MoveCardState { get { return _moveCardManager.State; } }

		public List<LaneViewModel> TopLevelLaneViewModels
		{
			get
			{
				// Built on first read from Board, so Board must be loaded by then.
				if (_topLevelLaneViewModels == null) InitializeTopLevelLaneViewModels();
				return _topLevelLaneViewModels;
			}
		}

		public BackLogLaneViewModel BackLogViewModel
		{
			get
			{
				if (_backLogLaneViewModel == null) InitializeBacklogViewModel();
				return _backLogLaneViewModel;
			}
		}

		public ArchiveLaneViewModel ArchiveViewModel
		{
			get
			{
				if (_archiveLaneViewModel == null) InitializeArchiveViewModel();
				return _archiveLaneViewModel;
			}
		}

		public bool ShowReturnToBoardBar
		{
			get { return _sessionStateManager.HasConnectedBoardHistory(_userContext.SessionState); }
		}

		public string ReturnToBoardText
		{
			// For example, a history entry titled "Sprint" gives "Return to Sprint".
			get { return (ShowReturnToBoardBar ? $"Return to {_sessionStateManager.GetConnectedBoardHistory(_userContext.SessionState).Title}" : string.Empty); }
		}

		public bool IsArchiveInitializing { get; private set; }

		public bool IsDeepLink { get; set; }

		public void Initialize()
		{
			// The reload button is hidden before the IsInitializing check, so a repeated call
			// still hides it.
			_messageService.Publish<ShowReloadButtonMessage<bool>>(new ShowReloadButtonMessage<bool>(this, false));

			if (IsInitializing)
				return;

			// The move state is kept when a revert or a WIP-comment move is pending, because
			// LoadBoard reads the card, lane and position from it.
			if (!RevertMovePending && string.IsNullOrEmpty(MoveWithWipComment))
			{
				_moveCardManager.Reset();
			}

			// The load runs in the background. Failures go to OnBoardInitializeError, which clears
			// the loading flags.
			TaskUtility.RunAsync(async () =>
			{
				await LoadBoard();
			}, OnBoardInitializeError);
		}

		/// <summary>
		/// Replaces the board and the move state. Lane view models are not rebuilt here.
		/// </summary>
		public async Task Restore(long boardId, MoveCardState state)
		{
			Board = await _boardService.Get(boardId, _userContext.ToActionContext());
			_boardId = boardId;
			_moveCardManager = new MoveCardStateManager(state);
		}

		public void Measure()
		{
			if (!IsInitialized)
				return;

			// Width is the sum of the backlog, every top-level lane and the archive, and height is
			// the tallest of them. For example, a backlog of 200x300, lanes of 150x400 and 150x250
			// and an archive of 100x500 give 600x500.
			var boardLaneMeasurement = BackLogViewModel.Measure();

			// The cast to the base type exposes MeasuredSize and Measure(Size) on each lane.
			var lanes = TopLevelLaneViewModels.Cast<LaneViewModelBase<LaneViewModel>>().ToList();

			var maxSize = new Size(
				lanes.Sum(vm => vm.MeasuredSize.Width),
				lanes.Max(vm => vm.MeasuredSize.Height));

			var archiveMeasurement = ArchiveViewModel.Measure();

			var boardMeasuredSize = new Size(
				boardLaneMeasurement.Width + maxSize.Width + archiveMeasurement.Width,
				Math.Max(boardLaneMeasurement.Height, Math.Max(maxSize.Height, archiveMeasurement.Height)));

			// Taken from the first-pass heights, before any lane is stretched. In the example both
			// lanes are shorter than 500 and are re-measured against 600x500.
			var lessThanMax = lanes.Where(v => v.MeasuredSize.Height < boardMeasuredSize.Height).ToList();

			if (boardLaneMeasurement.Height < boardMeasuredSize.Height)
			{
				BackLogViewModel.Measure(boardMeasuredSize);
			}

			if (archiveMeasurement.Height < boardMeasuredSize.Height)
			{
				ArchiveViewModel.Measure(boardMeasuredSize);
			}

			foreach (var laneViewModel in lessThanMax)
			{
				laneViewModel.Measure(boardMeasuredSize);
			}

			_measuredSize = boardMeasuredSize;
		}

		public async Task MoveCard(ILaneViewModel destinationViewModel, int position)
		{
			// Ignored unless a card was selected by CardLongPressed.
			if (!MoveCardInProgress) return;

			AllowBoardSelection = false;
			_messageService.Publish(new BoardBusyMessage(this, true));

			var card = BoardHelper.GetCard(Board, _moveCardManager.State.CardId);
			var lanes = BoardHelper.GetLanesFor(Board, destinationViewModel.Lane.ClassType);
			// Updates the move state with the destination and returns the destination's WIP state.
			// The board's BaseWipOnCardSize setting is passed along.
			var laneWipState = _moveCardManager.SelectDestination(card, destinationViewModel.Lane, lanes, Board.BaseWipOnCardSize, position);

			// Published before any service call, so the UI also hears about moves that stop below.
			_messageService.Publish(new MoveCardMessage(this, _moveCardManager.State, laneWipState));

			var newState = _moveCardManager.State;

			if (!ReferenceEquals(laneWipState, LaneWithWipState.NotSet))
			{
				// Over the limit, nothing is sent and the board stays busy. The move can later go
				// out with a MoveWithWipComment through LoadBoard, or be undone with RevertMove.
				if (laneWipState.WipState == WipState.Over)
					return; // We are moving over the WIP Limit, so stop until the request is completed.
			}

			// For example, moving a card from position 2 to 2 in the same lane changes nothing.
			if (newState.SameLaneMove && newState.OldPosition == newState.NewPosition)
			{
				return; // No visible move, so skip the call
			}

			// Normal moves carry an empty comment.
			await _moveCardService.MoveCard(newState.CardId, newState.DestinationLaneId, newState.NewPosition, Board.Id, string.Empty, _userContext.ToActionContext());
		}

		/// <summary>
		/// Restores the card to its source in the move state and publishes it with no WIP state.
		/// The board stays busy and selection stays blocked. Clearing RevertMovePending keeps
		/// LoadBoard from reverting again.
		/// </summary>
		public void RevertMove()
		{
			AllowBoardSelection = false;
			_messageService.Publish(new BoardBusyMessage(this, true));
			RevertMovePending = false;
			_moveCardManager.ResetToSource();
			_messageService.Publish(new MoveCardMessage(this, _moveCardManager.State, null));
		}

		/// <summary>
		/// Unlike RevertMove, this re-enables selection, clears busy and ends the move-in-progress
		/// state.
		/// </summary>
		public void CancelMove()
		{
			AllowBoardSelection = true;
			_moveCardManager.Reset();
			_messageService.Publish(new BoardBusyMessage(this, false));
			_messageService.Publish(new MoveCardMessage(this, _moveCardManager.State, null));
			_messageService.Publish(new MoveCardInProgressMessage(this, false));
		}

		public async Task<bool> ShouldShowBoardsList()
		{
			// True when nothing is selected and the list was not requested.
			var contextMayHaveCachedBoard = (!HasBoardSelection && !_boardsListWasRequested);

			var actionContext = new ActionContext(_userContext);
			// Only when offline, with a selection, and with no list request does the answer depend
			// on the cache: the list is shown if the selected board has no cached cards.
			return (_reachabilityManager.HasConnection || !HasBoardSelection || _boardsListWasRequested) ? contextMayHaveCachedBoard : !await _boardService.HasCards(_boardId, actionContext);
		}

		public async Task InitalizeBoardLite()
		{
			if (HasBoardSelection)
			{
				Throw.IfNull(() => _userContext);
				// The result may be null. LoadBoard checks for that and clears the selection.
				BoardLite = await _boardLiteService.Get(_boardId, new ActionContext(_userContext));

				if (BoardLite != null)
				{
					Title = BoardLite.Title;
				}
			}
		}

		public async Task SetBoardSelection()
		{
			// Reads the app-wide JalvaLixApp.UserContext, not _userContext.
			var actionContext = new ActionContext(JalvaLixApp.UserContext);

			// A LastBoardId in the context takes priority over the saved setting.
			// lastBoardHasCache is true when offline with no cached cards for that board, and in
			// that case the selection is cleared.
			if (JalvaLixApp.UserContext.LastBoardId.HasValue)
			{
				var lastBoardHasCache = !_reachabilityManager.HasConnection && !(await _boardService.HasCards(JalvaLixApp.UserContext.LastBoardId.Value, actionContext));

				if (lastBoardHasCache)
				{
					ResetBoardSelection(BoardLite.Empty.Id);
				}
				else
				{
					ResetBoardSelection(JalvaLixApp.UserContext.LastBoardId.Value);
				}

				return;
			}

			var setting = _settingsService.GetUserSetting(JalvaLixApp.UserContext.User.Id);

			// A saved value of 0 means no board, so the selection is left unchanged.
			if (setting.LastBoardSelected == 0)
			{
				return;
			}

			var hasCache = await _boardService.HasCards(setting.LastBoardSelected, actionContext);

			bool isOfflineWithNoCache = (!_reachabilityManager.HasConnection && !hasCache);

			if (isOfflineWithNoCache)
			{
				ResetBoardSelection(BoardLite.Empty.Id);
			}
			else
			{
				ResetBoardSelection(setting.LastBoardSelected);
			}
		}

		public void ShowBoardsListRequested()
		{
			_boardsListWasRequested = true;
		}

		public bool DidMoveWithinWipLimits(MoveCardMessage message)
		{
			// A null WIP state, as RevertMove and CancelMove send, counts as within limits.
			return (message.LaneWithWipState == null ||
					message.LaneWithWipState.WipState != WipState.Over);
		}

		/// <summary>
		/// Writes the move into the cache, reloads the board and rebuilds the lane models. The
		/// archive is fetched only if it was loaded or is open. The move state is reset only on
		/// success, so a failed move keeps its source for RevertMove.
		/// </summary>
		public async Task UpdateBoardAfterMove(bool moveSuccessful)
		{
			await _boardService.UpdateCacheAfterCardMove(_moveCardManager.State, Board, _userContext.ToActionContext());

			Board = await _boardService.Get(_boardId, _userContext.ToActionContext(), true);
			InitializeBacklogViewModel();
			InitializeTopLevelLaneViewModels();

			if (IsArchiveLoaded || IsArchiveOpen)
			{
				Board.Archive = await _boardService.GetArchive(Board, new ActionContext(_userContext));
			}

			InitializeArchiveViewModel();
			Measure();

			if (moveSuccessful)
			{
				_moveCardManager.Reset();
			}
		}

		public void BoardMoveCompleted(bool moveSuccessful)
		{
			// Selection is re-enabled only after a successful move.
			AllowBoardSelection = moveSuccessful;
			_messageService.Publish(new BoardBusyMessage(this, false));
		}

		async Task LoadBoard()
		{
			// Does nothing while BoardLite is the Empty instance. A null BoardLite still proceeds
			// and is fetched below.
			if (BoardLite != BoardLite.Empty)
			{
				AllowBoardSelection = false;
				IsInitializing = true;
				_messageService.Publish(new BoardLoadingMessage<LoadingIconState>(this, LoadingIconState.Start, true));

				if (BoardLite == null)
				{
					await InitalizeBoardLite();
				}

				// No board lite was found, so the selection is cleared. For a deep link while
				// online, UnauthorizedAccessMessage is published once and IsDeepLink is cleared.
				if (BoardLite == null)
				{
					ResetBoardSelection(BoardLite.Empty.Id);
					AllowBoardSelection = true;
					_messageService.Publish(new BoardLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, true));
					IsInitializing = false;

					if (IsDeepLink && _reachabilityManager.HasConnection)
					{
						IsDeepLink = false;
						_messageService.Publish(new UnauthorizedAccessMessage(this));
					}
				}
				else if (_settingsService.GetUserSetting(_userContext.User.Id).LastBoardSelected == 0 || _userContext.LastBoardId != null)
				{
					// The revert is written to the cache before the fetch, so the fetched board
					// shows the card back at its source.
					if (RevertMovePending)
					{
						Throw.IfNull(() => Board);
						RevertMovePending = false;
						_moveCardManager.ResetToSource();
						await _boardService.UpdateCacheAfterCardMove(_moveCardManager.State, Board, _userContext.ToActionContext());
						_moveCardManager.Reset();
					}

					// Completes the over-limit move with the user's comment, then clears the
					// comment and the move state.
					if (!string.IsNullOrEmpty(MoveWithWipComment))
					{
						var state = _moveCardManager.State;
						await _moveCardService.MoveCard(state.CardId, state.DestinationLaneId, state.NewPosition, Board.Id, MoveWithWipComment, _userContext.ToActionContext());
						MoveWithWipComment = string.Empty;
						_moveCardManager.Reset();
					}

					_loadBoardRequested = true;
					// A full reinitialize is asked for only when online and the context requests
					// it.
					Board = await _boardService.Get(_boardId, new ActionContext(_userContext), true, _reachabilityManager.HasConnection && _userContext.ReinitializeBoard);

					await _boardLiteService.UpdateRecentBoards(_userContext.ToActionContext(), Board);

					_settingsService.SaveLastBoardSelectedUserSetting(Board.Id, _userContext.User.Id);

					InitializeBacklogViewModel();
					InitializeTopLevelLaneViewModels();

					if (IsArchiveLoaded || IsArchiveOpen)
					{
						Board.Archive = await _boardService.GetArchive(Board, new ActionContext(_userContext));
					}

					InitializeArchiveViewModel();
					Measure();
					AllowBoardSelection = true;
					_messageService.Publish(new BoardLoadedMessage(this, _userContext.ReinitializeBoard));
					// ReinitializeBoard is cleared only when online, so an offline load leaves the
					// request for a later load.
					if (_reachabilityManager.HasConnection) _userContext.ReinitializeBoard = false;
					_messageService.Publish(new BoardLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, true));
					IsInitializing = false;
				}
				else
				{
					// Reached when a last board is saved in settings and the context has no
					// LastBoardId. The board is not fetched, and only the reload button is shown.
					AllowBoardSelection = true;
					_messageService.Publish(new ShowReloadButtonMessage<bool>(this, true));
					_messageService.Publish(new BoardLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, true));
					IsInitializing = false;
				}
			}
		}

		/// <summary>
		/// Clears the loading flags but leaves _loadBoardRequested and the selection as they were.
		/// </summary>
		void OnBoardInitializeError(Exception exc)
		{
			IsInitializing = false;
			AllowBoardSelection = true;
			_messageService.Publish(new BoardLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, false));
		}

		void OnArchiveLoadedError(Exception exc)
		{
			IsArchiveInitializing = false;
			AllowBoardSelection = true;
			_messageService.Publish(new ArchiveLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, false));
		}

		public List<Card> GetCards()
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException("Cannot get Cards until after Board has been Initialized.");
			}

			// Flattens the cards of Board.Lanes in lane order.
			return Board.Lanes.SelectMany(l => l.Cards).ToList();
		}

		public void LoadArchive()
		{
			// Returns while an earlier archive load is still marked as running.
			if (IsArchiveInitializing)
				return;

			TaskUtility.RunAsync(async () =>
			{
				IsArchiveInitializing = true;
				AllowBoardSelection = false;
				_messageService.Publish(new ArchiveLoadingMessage<LoadingIconState>(this, LoadingIconState.Start, true));
				var board = Board;
				Board.Archive = await _boardService.GetArchive(board, new ActionContext(_userContext));
				InitializeArchiveViewModel();
				Measure();
				AllowBoardSelection = true;
				_messageService.Publish(new ArchiveLoadedMessage(this));
				_messageService.Publish(new ArchiveLoadingMessage<LoadingIconState>(this, LoadingIconState.Stop, true));
				IsArchiveInitializing = false;
			}, OnArchiveLoadedError);
		}

		public void LaneToggled(long laneId)
		{
			// The two checks are independent, so an id equal to both ids toggles both panels.
			if (laneId == Board.BacklogTopLevelLaneId)
			{
				IsBackLogOpen = !IsBackLogOpen;
			}

			if (laneId == Board.ArchiveTopLevelLaneId)
			{
				IsArchiveOpen = !IsArchiveOpen;
			}
		}

		public LaneType GetLaneType(long laneId)
		{
			// The backlog lane gives Ready, the archive lane gives Completed, and any other id
			// gives Untyped.
			if (laneId == Board.BacklogTopLevelLaneId)
			{
				return LaneType.Ready;
			}

			return laneId == Board.ArchiveTopLevelLaneId ? LaneType.Completed : LaneType.Untyped;
		}

		public CardLongPressedResult CardLongPressed(long cardId, ILaneViewModel sourceLaneViewModel, int index)
		{
			if (CanMoveCard)
			{
				var state = _moveCardManager.State;
				// A different card becomes the selection. PreviouslySelectedCardId is set only
				// when a move was already in progress.
				if (state.CardId != cardId)
				{
					var result = new CardLongPressedResult
					{
						PreviouslySelectedCardId = (!_moveCardManager.MoveInProgress) ? null : state.CardId,
						SelectionSuccessful = true,
						SelectedCardId = cardId
					};

					_moveCardManager.SelectCard(cardId, sourceLaneViewModel.LaneId, index);
					_messageService.Publish(new MoveCardInProgressMessage(this, true));
					return result;
				}

				// No card to for move
				AllowBoardSelection = true;
				// Pressing the already selected card deselects it: the move state is reset, busy
				// is cleared, and the result still reports SelectionSuccessful false.
				_moveCardManager.Reset();
				_messageService.Publish(new MoveCardInProgressMessage(this, false));
				_messageService.Publish(new BoardBusyMessage(this, false));
			}

			return new CardLongPressedResult { SelectionSuccessful = false };
		}

		public void ReturnToBoardCanceled()
		{
			TrackingHelper.Track(TrackingEvents.ReturnToBoardCanceled, _userContext);
			_sessionStateManager.ClearConnectedBoardHistory(_userContext.SessionState);
			_messageService.Publish(new ReturnToBoardMessage(this, ReturnToBoardAction.Cancel));
		}

		public void ReturnToBoard()
		{
			TrackingHelper.Track(TrackingEvents.ReturnToBoardTapped, _userContext);
			// Throw.IfNull throws when the history is empty.
			var previousBoard = _sessionStateManager.PopConnectedBoardHistory(_userContext.SessionState);
			Throw.IfNull(() => previousBoard);
			_messageService.Publish(new ReturnToBoardMessage(this, ReturnToBoardAction.Return, previousBoard.Id));
		}

		void ResetBoardSelection(long boardId)
		{
			// The loaded board is dropped only when the id changes, and the same id keeps it. The
			// open flags are set through the fields, so the setters' view model access and Measure
			// do not run.
			if (_boardId != boardId)
			{
				_boardId = boardId;
				BoardLite = BoardLite.Empty;
				_loadBoardRequested = false;
				Board = null;
				_isBackLogOpen = false;
				_isArchiveOpen = false;
			}

			if (!RevertMovePending && string.IsNullOrEmpty(MoveWithWipComment))
			{
				_moveCardManager.Reset();
			}
		}

		void InitializeTopLevelLaneViewModels()
		{
			var actionContext = new ActionContext(_userContext);
			// The join keeps only lanes listed in TopLevelLaneIds, ordered by Index. An id with no
			// lane is dropped, and a repeated id yields the lane twice.
			_topLevelLaneViewModels = Board.Lanes
				.Join(Board.TopLevelLaneIds, l => l.Id, i => i, (l, i) => l)
				.OrderBy(l => l.Index)
				.Select(l => new LaneViewModel(Board, l, _cardSpacing, actionContext))
				.ToList();
		}

		void InitializeBacklogViewModel()
		{
			var actionContext = new ActionContext(_userContext);
			// Null when no backlog lane has the top-level id, and SingleOrDefault throws if
			// several do.
			_backLogLaneViewModel = Board.Backlog
				.Where(l => l.Id == Board.BacklogTopLevelLaneId)
				.Select(l => new BackLogLaneViewModel(Board, l, IsBackLogOpen, _cardSpacing, actionContext))
				.SingleOrDefault();
		}

		void InitializeArchiveViewModel()
		{
			var actionContext = new ActionContext(_userContext);
			// Same as the backlog, but the model also gets IsArchiveLoaded.
			_archiveLaneViewModel = Board.Archive
				.Where(l => l.Id == Board.ArchiveTopLevelLaneId)
				.Select(l => new ArchiveLaneViewModel(Board, l, IsArchiveOpen, IsArchiveLoaded, _cardSpacing, actionContext))
				.SingleOrDefault();
		}
	}
}
