/*
 * BoardService caches boards and their cards. It decides, based on connectivity and session state,
 * whether to fetch from the remote API or read the local repositories. When connected and the
 * session lacks a board, the Get and GetArchive calls go through the refresh paths. Those paths
 * store the API result in the board repository, save cards through the inherited Save, and mark
 * the board or archive in session state. Otherwise they read the board repository and
 * _cardRepository. UpdateCacheAfterCardMove renumbers card indexes in the in-memory board after a
 * move and saves only the cards it touched.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

#endregion

namespace JalvaLix.Core.ApplicationServices
{
    public class BoardService : CardServiceBase, IBoardService, ILocalCacheStorage
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (BoardService));
        /// <summary>
        /// Remote source, called only from the RefreshCache and RefreshArchiveCache paths.
        /// </summary>
        private readonly IJalvaLixApi api;
        private readonly IBoardRepository boardRepository;
        private readonly IReachabilityManager reachabilityManager;

        public BoardService(IJalvaLixApi api, IBoardRepository boardRepository, ICardRepository cardRepository,
            IReachabilityManager reachabilityManager, ISessionStateManager sessionStateManager)
            : base(cardRepository, sessionStateManager)
        {
            this.boardRepository = boardRepository;
            this.reachabilityManager = reachabilityManager;
            this.api = api;
        }

        /// <summary>
        /// Only session entries are removed here; the repository keeps its boards, and Purge is
        /// what empties it.
        /// </summary>
        public void Clear(ActionContext actionContext)
        {
            log.Debug("Clear called.");
            var boardIds = _sessionStateManager.GetBoardIds(actionContext.SessionState, true);
            boardIds.ForEach(b => { _sessionStateManager.RemoveBoard(actionContext.SessionState, b); });
        }

        public async Task<Board> Get(long boardId, ActionContext actionContext, bool includeCards = false,
            bool invalidateCache = false)
        {
            // Dropping the session entry makes the HasBoard check below fail, so a connected
            // device refetches; offline, the repository copy is still returned.
            if (invalidateCache) _sessionStateManager.RemoveBoard(actionContext.SessionState, boardId);
            
            Board board;
            // Offline, the repository is read even when the board was never cached, and GetCache
            // then returns whatever the repository yields for that id.
            if (reachabilityManager.HasConnection && !_sessionStateManager.HasBoard(actionContext.SessionState, boardId, includeCards))
            {
                board = await RefreshCache(boardId, actionContext, includeCards);
            }
            else
            {
                board = await GetCache(boardId, actionContext, includeCards);
            }
            
            log.Debug("Get for board {0} complete{1}.", boardId, includeCards ? " with cards" : string.Empty);
            return board;
        }

        public async Task<List<long>> GetAllCachedIds(ActionContext actionContext)
        {
			log.Debug("BoardService.GetAllCachedIds called");
            return await boardRepository.GetAllCachedIdsAsync (actionContext);
        }

        public async Task<List<Lane>> GetArchive(Board board, ActionContext actionContext)
        {
            if (reachabilityManager.HasConnection && !_sessionStateManager.HasArchive(actionContext.SessionState, board.Id))
            {
                // The flag is cleared before the refresh, and RefreshArchiveCache sets it back to
                // true only after the archive cards are saved.
                board.ArchiveLoaded = false;
                return await RefreshArchiveCache(board, actionContext);
            }
            return await GetArchiveCache(board, actionContext);
        }

        public async Task<List<Board>> Get(List<long> boardIds, ActionContext actionContext)
        {
            Throw.IfNull(() => boardIds);

            var sessionBoardIds = _sessionStateManager.GetBoardIds(actionContext.SessionState, false);
            // Every board in session state is loaded, not just the requested ones, so the result
            // can hold extra boards: with session ids {1,2} and a request for {2,3}, it returns
            // the cached 1 and 2 plus a fetched 3.
            var boards = await GetCache(sessionBoardIds, actionContext) ?? new List<Board>();
                
            // Offline, only cached boards are returned, even when requested ids are missing.
            if (sessionBoardIds.DiffersFrom(boardIds) && reachabilityManager.HasConnection)
            {
                var newBoardIds = boardIds.Except(sessionBoardIds).ToList();
                var newBoards = await RefreshCache(newBoardIds, actionContext);
                boards.AddRange(newBoards);
            }

            log.Debug("Get for {0} boards complete.", boards.Count);
            return boards;
        }
        
        public async Task<Board> RefreshCache(long boardId, ActionContext actionContext, bool includeCards = false)
        {
            var board = await api.GetBoard(boardId, actionContext, includeCards);
            // Records whether this board instance carries its cards.
            board.CardsLoaded = includeCards;

            if (includeCards)
            {
                // Collect all the cards together
                var laneCards = board.Lanes.Union(board.Backlog).ToList();
                BoardHelper.InitializeCards(board, laneCards);

                // Copy the host board to punch the board into the session cache.
                var sessionBoard = board.Copy();
                await SaveCardsToCache(sessionBoard, actionContext);

                // The board record is saved without cards; cards are stored separately by
                // SaveCardsToCache, and GetCache reattaches them by board id and version.
                BoardHelper.ClearCards(sessionBoard, true);
                await boardRepository.SaveAsync(sessionBoard, actionContext);

                // Local initialization runs on the returned board's cards after both saves.
                laneCards.SelectMany(l => l.Cards).ToList().ForEach(c => CardHelper.InitializeLocal(c, board, actionContext));
            }
            else
            {
                await boardRepository.SaveAsync(board, actionContext);
            }

            // The session holds the fetched board, which makes later Get calls for this id read
            // the cache.
            _sessionStateManager.SetBoard(actionContext.SessionState, board);
            return board;
        }

        public async Task<List<Board>> RefreshCache(List<long> boardIds, ActionContext actionContext)
        {
            var boards = new List<Board>();
            // Boards are fetched one at a time without cards, and a failure on any id stops the
            // loop with nothing returned.
            foreach (var boardId in boardIds)
            {
                boards.Add(await RefreshCache(boardId, actionContext));
            }
            return boards;
        }

        public async Task<bool> Exists(long boardId, ActionContext actionContext)
        {
            return await boardRepository.ExistsAsync(boardId, actionContext);
        }

        public async Task<bool> HasCards(long boardId, ActionContext actionContext)
        {
            return await boardRepository.HasCardsAsync(boardId, actionContext);
        }

        public void Purge(ActionContext actionContext)
        {
            boardRepository.Purge(actionContext);
        }

        public bool IsArchiveLoaded(Board board, ActionContext actionContext)
        {
            // Online, the session flag is what counts; offline, the ArchiveLoaded value stored on
            // the board is used. A null board is never loaded.
            return reachabilityManager.HasConnection
                ? board != null && _sessionStateManager.HasArchive(actionContext.SessionState, board.Id)
                : board != null && board.ArchiveLoaded;
        }

        public async Task UpdateCacheAfterCardMove(MoveCardState state, Board board, ActionContext actionContext)
        {
            var card = BoardHelper.GetCard(board, state.CardId);
            
            var oldLane = BoardHelper.GetLane(board, state.SourceLaneId);
            var newLane = BoardHelper.GetLane(board, state.DestinationLaneId);

            // Update the in memory Board with the location change (it's location based and we need that maintained here)
            card.LaneId = newLane.Id;
            card.LaneTitle = newLane.Title;

            List<Card> cards;
            // Within one lane, only cards between the old and new index shift by one toward the
            // gap the card left.
            if (state.SourceLaneId == state.DestinationLaneId)
            {
                // Same position: nothing is renumbered or saved.
                if (card.Index == state.NewPosition)
                    return;

                int oldIndex = card.Index;
                int newIndex = state.NewPosition;
                bool forward = oldIndex < newIndex;
                // Example moving forward from 1 to 4: cards at 2 and 3 become 1 and 2, the card at
                // 4 is left alone, and the moved card gets 4 - 1 = 3.
                cards = oldLane.Cards.Where(c => (forward && c.Index > oldIndex && c.Index < newIndex) ||
                                                 (!forward && c.Index < oldIndex && c.Index > newIndex)).ToList();
                var replaced = oldLane.Cards.SingleOrDefault(c => c.Index == newIndex);
                // Moving backward from 4 to 1: cards at 2 and 3 become 3 and 4, the card that held
                // 1 becomes 2, and the moved card takes 1.
                if (!forward && replaced != null)
                {
                    replaced.Index++;
                }

                foreach (var c in cards)
                    c.Index += forward ? -1 : 1;
                // Int32.MaxValue appends to the end: with indexes 0 to 3 and card 1 moved there,
                // cards 2 and 3 drop to 1 and 2, the maximum (including the moved card at 1) is 2,
                // so it gets 3.
                card.Index = state.NewPosition == Int32.MaxValue
                    ? (oldLane.Cards.Max(c => c.Index) + 1)
                    : Math.Max(0, state.NewPosition + (forward ? -1 : 0));
                cards.Add(card);
                if (replaced != null && !forward)
                {
                    cards.Add(replaced);
                }
            }
            else
            {
                // Cards after the moved card in the source lane shift down by one to close its
                // gap.
                var fillCards = oldLane.Cards.Where(c => c.Id != state.CardId && c.Index >= card.Index).ToList();
                if (fillCards.Any())
                {
                    foreach (var c in fillCards)
                        c.Index--;
                }

                // An empty destination lane always puts the card at 0, whatever position was
                // requested.
                card.Index = newLane.Cards.Any() ? state.NewPosition : 0;
                // Destination cards at or after the new index shift up by one to make room.
                var bumpCards = newLane.Cards.Where(c => c.Id != state.CardId && c.Index >= card.Index).ToList();
                if (bumpCards.Any())
                {
                    foreach (var c in bumpCards)
                        c.Index++;
                }
                cards = fillCards.Concat(bumpCards).Concat(new[] {card}).ToList();
            }
            
            // Only the renumbered cards and the moved card are saved; the rest of the board is
            // unchanged.
            await Save(cards, board, actionContext);
        }
        
        private async Task<Board> GetCache(long boardId, ActionContext actionContext, bool includeCards = false)
        {
            var board = await boardRepository.GetAsync(boardId, actionContext);
            if (board != null && includeCards)
            {
                // Cards are looked up by board id together with the board's stored Version.
                var cards = await _cardRepository.GetByBoardIdAsync(boardId, board.Version, actionContext);
                BoardHelper.AddCards(board, cards);
            }
            return board;
        }
        
        private async Task<List<Board>> GetCache(List<long> boardIds, ActionContext actionContext)
        {
            return await boardRepository.GetAsync(boardIds, actionContext);
        }
        
        private async Task<List<Lane>> GetArchiveCache(Board board, ActionContext actionContext)
        {
            Throw.IfNull(() => board);
            
            var laneIds = board.Archive.Select(l => l.Id).ToList();
            var cards = await _cardRepository.GetByLaneIdsAsync(laneIds, board.Version, actionContext);
            foreach (var lane in board.Archive)
                lane.Cards = cards.Where(c => c.LaneId == lane.Id).ToList();
            return board.Archive;
        }

        private async Task<List<Lane>> RefreshArchiveCache(Board board, ActionContext actionContext)
        {
            var cards = await api.GetArchiveCards(board.Id, actionContext);
            // Cards with the "GhostCard" system type are dropped before being attached or saved.
            cards = cards.Where(c => c.SystemType != "GhostCard").ToList();

            board.Archive.SetCards(cards);
            BoardHelper.InitializeCards(board, board.Archive);
            await Save(cards, board, actionContext);

            // The flags are set before the board is saved, so the stored board keeps ArchiveLoaded
            // true for offline IsArchiveLoaded checks.
            _sessionStateManager.SetArchive(actionContext.SessionState, board.Id);
            board.ArchiveLoaded = true;
            await boardRepository.SaveAsync(board, actionContext);
            return board.Archive;
        }

        private async Task SaveCardsToCache(Board board, ActionContext actionContext)
        {
            // Only lane and backlog cards are gathered; archive cards are saved by
            // RefreshArchiveCache.
            List<Card> cards = board.Lanes.Union(board.Backlog).SelectMany(l => l.Cards).ToList();
            await Save(cards, board, actionContext);
        }

    }
}
