/*
 * Loads task boards from local storage or the remote API and keeps the local repositories and
 * per-session state in step. When there is no connection, it also merges task cards created
 * offline into a board. Get and GetLite read locally when session state already records the board
 * or when the device is offline; otherwise they fetch from the API, Save the result and record it
 * in session state. Save stores the cards separately from a copy of the board whose lanes are
 * emptied, and local reads rebuild the lanes from the card store only when CardsLoaded is set.
 * GetRemoteImpl deletes stored task cards before refetching, then drops ids that vanished remotely
 * from the assigned and subscribed card state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

#pragma warning disable 1591

namespace JalvaLix.Core.ApplicationServices
{
    public class TaskBoardService : CardServiceBase, ITaskBoardService, ILocalCacheStorage
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TaskBoardService));
        private readonly IOfflineCardRepository offlineCardRepository;
        private readonly IAssignedCardsStateService assignedCardsStateService;
        private readonly ISubscribedCardsStateService subscribedCardsStateService;
        private readonly ITaskboardRepository taskBoardRepository;
        private readonly IJalvaLixApi api;
        private readonly IReachabilityManager reachabilityManager;

        /// <summary>
        /// cardRepository and sessionStateManager go to the base class, which exposes them here as
        /// _cardRepository and _sessionStateManager.
        /// </summary>
        public TaskBoardService (IJalvaLixApi api, ICardRepository cardRepository, ITaskboardRepository taskBoardRepository, IOfflineCardRepository offlineCardRepository, IAssignedCardsStateService assignedCardsStateService, ISubscribedCardsStateService subscribedCardsStateService, IReachabilityManager reachabilityManager, ISessionStateManager sessionStateManager)
            : base(cardRepository, sessionStateManager)
        {
            this.subscribedCardsStateService = subscribedCardsStateService;
            this.assignedCardsStateService = assignedCardsStateService;
            this.offlineCardRepository = offlineCardRepository;
            this.reachabilityManager = reachabilityManager;
            this.taskBoardRepository = taskBoardRepository;
            this.api = api;
        }

        /// <summary>
        ///     Gets a TaskBoard with all the Task Cards.
        /// </summary>
        /// <param name="board">The <see cref="Board" />.</param>
        /// <param name="taskBoardId">The task board id.</param>
        /// <param name="actionContext">The action context.</param>
        /// <returns>The <see cref="TaskBoard" />.</returns>
        public async Task<TaskBoard> Get (Board board, long taskBoardId, ActionContext actionContext)
        {
            Throw.IfNull(() => board);
            log.Debug("Getting TaskBoard with cards with TaskBoardId {0} and BoardId {1}.", taskBoardId, board.Id);
            // The final true asks session state whether the board is held together with its cards.
            // Being offline forces the local path even when nothing is stored, in which case
            // GetLocalImpl returns null.
            if (_sessionStateManager.HasTaskBoard(actionContext.SessionState, board.Id, taskBoardId, true) || !reachabilityManager.HasConnection)
            {
                var taskBoard = await GetLocalImpl(board, taskBoardId, actionContext);
                log.Debug("Getting TaskBoard with cards with TaskBoardId {0} and BoardId {1} complete.", taskBoardId, board.Id);
                return taskBoard;
            }
            var remoteTaskBoard = await GetRemoteImpl(board, taskBoardId, actionContext);
            log.Debug("Getting TaskBoard with cards with TaskBoardId {0} and BoardId {1} complete.", taskBoardId, board.Id);
            return remoteTaskBoard;
        }

        /// <summary>
        ///     Gets a <see cref="TaskBoard" /> without the Task Cards.
        /// </summary>
        /// <param name="board">The board.</param>
        /// <param name="taskBoardId">The task board id.</param>
        /// <param name="actionContext">The action context.</param>
        /// <returns>The <see cref="TaskBoard" />.</returns>
        public async Task<TaskBoard> GetLite (Board board, long taskBoardId, ActionContext actionContext)
        {
            Throw.IfNull(() => board);
            log.Debug("Getting a TaskBoard without cards with TaskBoardId {0} and BoardId {1}.", taskBoardId, board.Id);
            // Passes false where Get passes true, matching the lite read. As in Get, being offline
            // always takes the local path.
            if(_sessionStateManager.HasTaskBoard(actionContext.SessionState, board.Id, taskBoardId, false) || !reachabilityManager.HasConnection)
            {
                var liteTaskBoard = await GetLocalImpl(board, taskBoardId, actionContext);
                log.Debug("Getting a TaskBoard without cards with TaskBoardId {0} and BoardId {1} complete.", taskBoardId, board.Id);
                return liteTaskBoard;
            }

            // The final false asks the API to leave out cards. Setting CardsLoaded to false makes
            // later local reads return the lanes as stored, without refilling them from the card
            // repository.
            var result = await api.GetTaskBoard(board.Id, taskBoardId, actionContext, false);
            if (result != null)
            {
                result.CardsLoaded = false;
                await Save(result, board, actionContext);
                _sessionStateManager.SetTaskBoard(actionContext.SessionState, board.Id, result, false);
            }
            else log.Error(string.Format("TaskBoard {0} on Board {1} returned null from API.", taskBoardId, board.Id));
            log.Debug("Getting a TaskBoard without cards with TaskBoardId {0} and BoardId {1} complete.", taskBoardId, board.Id);
            return result;
        }

        /// <summary>
        /// Refreshes the stored board and session state from the API without returning it. Unlike
        /// GetRemoteImpl, it does not delete previously stored task cards first and does not update
        /// the assigned or subscribed card state.
        /// </summary>
        public async Task GetTaskBoardUpdates (Board board, long taskBoardId, bool includeCards, ActionContext actionContext)
        {
            var result = await api.GetTaskBoard(board.Id, taskBoardId, actionContext, includeCards);
            if (result == null)
            {
                log.Error("API request for boardId [{0}], taskBoardId [{1}] returned null.", board.Id, taskBoardId);
                return;
            }
            result.CardsLoaded = includeCards;
            await Save(result, board, actionContext);
            _sessionStateManager.SetTaskBoard(actionContext.SessionState, board.Id, result, includeCards);
        }

        /// <summary>
        /// Reads only from local storage. When offline, it also prepends offline cards whose
        /// ParentTaskboardId equals this board's id into their lanes. It returns early when
        /// connected or when the board is not stored.
        /// </summary>
        public async Task<TaskBoard> GetLocal (Board board, long taskBoardId, ActionContext actionContext)
        {
            var result = await GetLocalImpl(board, taskBoardId, actionContext);
            
            if (reachabilityManager.HasConnection || result == null) 
                return result;

            //  do the checking for offline
            var offlineCardsForBoard = await offlineCardRepository.GetAllAsync(actionContext);
            if (offlineCardsForBoard.Any())
            {
                var offlineTaskCards = from c in offlineCardsForBoard
                    where c.Card.ParentTaskboardId.HasValue &&
                          c.Card.ParentTaskboardId.Value == result.Id
                    select c.Card;

                foreach (var taskCard in offlineTaskCards)
                {
                    // Single throws if the card's LaneId matches no lane or more than one.
                    // Inserting at 0 puts offline cards ahead of stored ones: offline cards A then
                    // B in one lane end up ordered B, A, then the stored cards.
                    var lane = result.Lanes.Single(l => l.Id == taskCard.LaneId);
                    // Lanes can have null Cards here, because the board record is saved with its
                    // lane card lists cleared.
                    if (lane.Cards == null) lane.Cards = new List<Card>();
                    lane.Cards.Insert(0, taskCard);
                }
            }

            return result;
        }

        /// <summary>
        ///     Saves a <see cref="TaskBoard" />.
        /// </summary>
        /// <param name="taskBoard">The task board to save.</param>
        /// <param name="board">The board.</param>
        /// <param name="actionContext">The action context.</param>
        public async Task Save (TaskBoard taskBoard, Board board, ActionContext actionContext)
        {
            // A null board or null Lanes saves nothing and raises no error.
            if (taskBoard != null && taskBoard.Lanes != null)
            {
                var cards = taskBoard.Lanes.Where(l => l.Cards != null).SelectMany(l => l.Cards).ToList();

                // Only cards with Id greater than zero are written to the card store. Cards with
                // zero or negative ids are not saved by this method, since the board record below
                // carries no cards.
                var realCards = cards.Where(c => c.Id > 0).ToList();

                if (realCards.Any())
                    await Save(realCards, board, actionContext);

                var copyTaskBoard = taskBoard.Copy();

                //clear out cards, they'll be pulled out separately.
                foreach (var criteriaLane in copyTaskBoard.Lanes)
                {
                    // The board record is stored with null card lists.
                    // RefreshTaskCardsFromCardRepository refills the lanes from the card store on
                    // read when CardsLoaded is true. The lanes are cleared on the result of Copy,
                    // not on taskBoard.
                    criteriaLane.Cards = null;
                }
                await taskBoardRepository.SaveAsync(copyTaskBoard, actionContext);
            }
        }

        /// <summary>
        ///     Determines if a Taskboard exists.
        /// </summary>
        /// <param name="taskBoardId">The task board id.</param>
        /// <param name="actionContext">The action context.</param>
        /// <returns>True if the taskboard exists..</returns>
        public async Task<bool> Exists (long taskBoardId, ActionContext actionContext)
        {
            return await taskBoardRepository.ExistsAsync(taskBoardId, actionContext);
        }

        /// <summary>
        /// Clear only forgets the task boards held in session state and leaves stored data in
        /// place. Afterwards a connected Get goes to the API again. Purge is what empties the
        /// repository.
        /// </summary>
        public void Clear (ActionContext actionContext)
        {
            log.Debug("Clear called.");
            _sessionStateManager.RemoveTaskBoards(actionContext.SessionState);
        }

        public void Purge (ActionContext actionContext)
        {
            taskBoardRepository.Purge(actionContext);
        }

        /// <summary>
        /// Returns null when the repository has no board with this id; otherwise it passes the
        /// board on for lane rebuilding.
        /// </summary>
        private async Task<TaskBoard> GetLocalImpl (Board board, long taskBoardId, ActionContext actionContext)
        {
            var result = await taskBoardRepository.GetAsync(taskBoardId, actionContext);
            if (result != null)
            {
                result = await RefreshTaskCardsFromCardRepository(board, result, actionContext);
            }
            return result;
        }

        private async Task<TaskBoard> GetRemoteImpl (Board board, long taskBoardId, ActionContext actionContext)
        {
            Throw.IfNull(() => board);
            var taskCardIdsToDelete = new List<long>();
            // Reads the task cards currently stored for this board so their ids can later be
            // compared with what the API returns.
            var saveTaskCards = await GetTaskCards(board.Id, taskBoardId, actionContext);
            if (saveTaskCards != null && saveTaskCards.Any())
            {
                taskCardIdsToDelete = saveTaskCards.Select(c => c.Id).ToList();
                // Stored task cards are deleted before the API call. If the API then returns null,
                // they stay deleted and the method returns null.
                await _cardRepository.DeleteTaskCardsAsync(board.Id, taskBoardId, actionContext);
                _sessionStateManager.RemoveCards(actionContext.SessionState, board.Id, taskCardIdsToDelete);
            }

            var result = await api.GetTaskBoard(board.Id, taskBoardId, actionContext, true);
            if (result != null)
            {
                result.CardsLoaded = true;
                // Lanes are sorted by Index before saving, so both the stored and the returned
                // order follow Index.
                result.Lanes = result.Lanes.OrderBy(t => t.Index).ToList();

                await Save(result, board, actionContext);
                _sessionStateManager.SetTaskBoard(actionContext.SessionState, board.Id, result, true);
                _sessionStateManager.SetCards(actionContext.SessionState, result.Lanes.SelectMany(l => l.Cards).ToList());
            }
            else
            {
                log.Error("API request for boardId [{0}], taskBoardId [{1}] returned null.", board.Id, taskBoardId);
                return result;
            }

            var taskCardIdsFromRemote =
                result.Lanes.SelectMany(l => l.Cards)
                    .Select(c => c.Id).ToList();
            // Example: stored ids {1, 2, 3} and remote ids {2, 3, 4} give {1}, which is removed
            // from both the assigned and subscribed state. Id 4 is not added here.
            if (taskCardIdsToDelete.Any())
            {
                var taskCardIdsToRemoveFromAssignedCardsStateService =
                    taskCardIdsToDelete.Except(taskCardIdsFromRemote).ToList();

                await assignedCardsStateService.Remove(
                    taskCardIdsToRemoveFromAssignedCardsStateService, actionContext);
                await subscribedCardsStateService.Remove(
                    taskCardIdsToRemoveFromAssignedCardsStateService, actionContext);
            }

            return result;
        }

        private async Task<TaskBoard> RefreshTaskCardsFromCardRepository (Board board, TaskBoard taskBoard, ActionContext actionContext)
        {
            // Boards saved without cards (CardsLoaded false) are returned with their lanes exactly
            // as stored.
            if(taskBoard == null || !taskBoard.CardsLoaded)
                return taskBoard;

            Throw.IfNull(() => board);

            // A null result from GetTaskCards is treated as empty, which leaves every lane with an
            // empty list.
            var taskCards = await GetTaskCards(board.Id, taskBoard.Id, actionContext) ?? new List<Card>();

            // Every lane gets a fresh empty list before the cards are distributed by LaneId.
            // Single throws if a card's lane is missing from the board or is duplicated.
            taskBoard.Lanes.ForEach(l => l.Cards = new List<Card>());

            foreach (var taskCard in taskCards)
            {
                var lane = taskBoard.Lanes.Single(l => l.Id == taskCard.LaneId);
                lane.Cards.Add(taskCard);
            }

            return taskBoard;
        }
    }
}
