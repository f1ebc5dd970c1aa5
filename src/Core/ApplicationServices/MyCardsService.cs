/*
 * Keeps a user's list of cards: card identities come from a state store and are resolved into
 * cards and boards, while new pages come from the API through a subclass hook. GetAllCards matches
 * stored board/card identities against the fetched boards and cards, and can put offline cards
 * first. LoadCards does nothing when there is no connection or the session already has the page.
 * Otherwise it clears the stored state before page 1, and LoadCardsImpl stores the results, loads
 * boards, fetches any missing task boards and records the page on the state object. Subclasses
 * decide which pages count as loaded through HasCardsPage and UpdateSessionState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using JalvaLix.Core.Logging;

namespace JalvaLix.Core.ApplicationServices
{
    public abstract class MyCardsService : IMyCardsService
    {
        protected readonly IApplicationSettings applicationSettings;
        private readonly ICardService cardService;
        protected readonly IBoardService boardService;
        protected readonly ITaskBoardService taskBoardService;
        protected readonly ISessionStateManager sessionStateManager;
        protected readonly JalvaLix.Core.Interfaces.IReachabilityManager reachabilityManager;
        private readonly IMyCardsStateService myCardsStateService;
        private readonly ILog log;
        protected readonly IJalvaLixApi api;

        protected MyCardsService(
            IApplicationSettings applicationSettings,
            ICardService cardService,
            IBoardService boardService,
            ITaskBoardService taskBoardService,
            IMyCardsStateService myCardsStateService,
            ISessionStateManager sessionStateManager,
            JalvaLix.Core.Interfaces.IReachabilityManager reachabilityManager,
            JalvaLix.Core.API.IJalvaLixApi api)
        {
            this.applicationSettings = applicationSettings;
            this.cardService = cardService;
            this.boardService = boardService;
            this.taskBoardService = taskBoardService;
            this.myCardsStateService = myCardsStateService;
            this.sessionStateManager = sessionStateManager;
            this.reachabilityManager = reachabilityManager;
            this.api = api;
            // The logger is created from the runtime type, so log entries name the concrete
            // subclass rather than this base class.
            this.log = LogManager.GetLogger(this.GetType());
        }

        public async Task<List<Card>> GetAllCards(ActionContext actionContext)
        {
            var cards = new List<Card>();
            var boardCards = await myCardsStateService.GetAll(actionContext);
            // Board ids are taken from every stored identity, so the same board id can appear more
            // than once in this list.
            var boards = await boardService.Get(boardCards.Select(bcid => bcid.BoardId).ToList(), actionContext);
            var apiCards = await cardService.Get(boardCards, boards, actionContext);
            // Looping over the stored identities rather than the API cards keeps the stored order
            // and silently drops identities with no fetched card. For example, stored [A, B, C]
            // with fetched [C, A] gives [A, C].
            foreach (var id in boardCards)
            {
                // Matching is on CardId alone and is a linear search for each identity.
                var card = apiCards.FirstOrDefault(c => c.Id == id.CardId);
                if (card != null)
                {
                    cards.Add(card);
                }
            }

            if (IncludeOfflineCards)
            {
                var offlineCards = await cardService.GetOfflineCards(actionContext);
                var offline = offlineCards.Select(oc => oc.Card).ToList();
                // Inserting at index 0 puts every offline card ahead of the online ones, in the
                // order the card service returned them.
                cards.InsertRange(0, offline);
            }

            log.Debug("GetAllCards returning [{0}] cards.", cards.Count);
            return cards;
        }

        public async Task<bool> AreAllPagesLoaded(ActionContext actionContext)
        {
            return await myCardsStateService.AreAllPagesLoaded(actionContext);
        }

        public async Task Clear(ActionContext actionContext)
        {
            log.Debug("Clear called.");

            // The store is cleared before the session state is updated with page 0 by the
            // subclass.
            await myCardsStateService.Clear(actionContext);

            // update session state
            UpdateSessionState(actionContext.SessionState, 0);
        }

        /// <summary>
        /// Loads the cards for the page requested.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="actionContext">Action context.</param>
        public async Task LoadCards(int page, ActionContext actionContext)
        {
            log.Debug("LoadCards called for page {0}.", page);

            // Without a connection the method returns normally, so callers get a completed task
            // and the stored state is left unchanged.
            if (!this.reachabilityManager.HasConnection)
            {
                return;
            }

            // When the session already reports this page, no API call is made.
            if (!this.HasCardsPage(actionContext.SessionState, page))
            {
                // if we're going to reload page 1 we can wipe out everything
                // at that point because everything will be refreshed.
                if (page == 1)
                {
                    await this.myCardsStateService.Clear(actionContext);
                }

                // The state is read after the possible clear, so for page 1 it reflects the wiped
                // store.
                var myCardsState = await this.myCardsStateService.GetState(actionContext);
                await LoadCardsImpl(page, myCardsState, actionContext);
            }
        }

        public virtual async Task Add(Card card, ActionContext actionContext)
        {
            await myCardsStateService.Add(card, actionContext);
        }

        public virtual async Task TryRemove(Card card, ActionContext actionContext)
        {
            await myCardsStateService.Remove(card, actionContext);
        }

        public async Task TryRemove(List<long> cardIds, ActionContext actionContext)
        {
            await myCardsStateService.Remove(cardIds, actionContext);
        }

        protected abstract Task<PaginationResult<Card>> GetCardsFromApi(int page, ActionContext actionContext);
        /// <summary>
        /// When true, GetAllCards puts the card service's offline cards in front of the stored
        /// ones.
        /// </summary>
        protected abstract bool IncludeOfflineCards { get; }
        public abstract Task TryAddOrRemove(Card card, ActionContext actionContext);
        /// <summary>
        /// LoadCards uses this to skip pages the session already has.
        /// </summary>
        public abstract bool HasCardsPage(SessionState sessionState, int page);
        public abstract void UpdateSessionState(SessionState sessionState, int page);

        private async Task LoadCardsImpl(int page, MyCardsState state, ActionContext actionContext)
        {
            var result = await GetCardsFromApi(page, actionContext);
            // The API result is saved before boards are loaded. If a later step throws, the cards
            // stay stored but the page is never added to the state.
            await myCardsStateService.AddOrUpdateCards(result, actionContext);

            var cards = result.Items.ToList();

            // boards of the loaded cards
            var boardIds = cards.Select(c => c.BoardId).ToList();
            var boards = await boardService.Get(boardIds, actionContext);

            // get all the unique board/taskboard combos to try to load
            // their lanes/columns from the API.
            var boardTaskBoardIdentities = cards
                .Where(c => c.ParentTaskboardId.HasValue)
                .Select(c => new BoardTaskBoardIdentityComposition
                {
                    BoardId = c.BoardId,
                    TaskBoardId = c.ParentTaskboardId.Value
                }).Distinct(new BoardTaskBoardIdentityCompositionEqualityComparer()).ToList();

            // Cards with no parent task board were filtered out above, and the comparer collapses
            // repeated board/task board pairs, so each pair is checked once.
            foreach (var boardTaskBoardId in boardTaskBoardIdentities)
            {
                var board = boards.FirstOrDefault(b => b.Id == boardTaskBoardId.BoardId);
                // if we have the board, make sure the taskboard is there and try to update
                // lanes and columns if necessary.
                if (board != null)
                {
                    var taskBoard = await this.taskBoardService.Get(board, boardTaskBoardId.TaskBoardId, actionContext);
                    if (taskBoard == null)
                    {
                        // This runs only when the task board is not found locally. It asks for its
                        // updates with the flag set to true.
                        await this.taskBoardService.GetTaskBoardUpdates(board, boardTaskBoardId.TaskBoardId, true, actionContext);
                    }
                }
            }

            // The page is recorded only after every task board check has finished.
            state.AddPageResult(page, result);
        }
    }
}
