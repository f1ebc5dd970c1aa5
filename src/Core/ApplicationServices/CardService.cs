/*
 * Keeps cards in step between the remote JalvaLix API, a local card cache and per-session state,
 * using the server when the reachability manager reports a connection and the cache or an offline
 * queue otherwise. Reads check session state first and fetch from the API only what is not already
 * held. Adds made while offline are queued as OfflineCard records, which SaveCardAsync later
 * replays through the same Add methods. Writes send a copy of the card to the API and save what
 * the server returns, and saving a task card refreshes its taskboard's parent card and rebuilds
 * that taskboard view. API failures on add, update and move come back as CardSaveResponse values
 * rather than exceptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Timers;
using System.Reflection;

using JalvaLix.Core.API;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Maps;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;

namespace JalvaLix.Core.ApplicationServices
{
    /// <summary>
    /// The card cache (_cardRepository) and session state (_sessionStateManager) are inherited from
    /// CardServiceBase, and base.Save is used wherever the parent-taskboard refresh of the
    /// overridden Save must be skipped.
    /// </summary>
    public class CardService : CardServiceBase, ICardService, ILocalCacheStorage
    {
        /// <summary>
        /// One logger per class, resolved through reflection on the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IOfflineCardRepository _offlineCardRepository;
        private readonly ICommentRepository _commentRepository;
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IMessageService _messageService;
        private readonly IReachabilityManager _reachabilityManager;
        private readonly IJalvaLixApi _api;
        private readonly ITaskBoardService _taskBoardService;
        private readonly IOfflineService _offlineService;
        private readonly IMoveCardService _moveCardService;

        public CardService(IMessageService messageService, IReachabilityManager reachabilityManager, IJalvaLixApi api, ITaskBoardService taskBoardService, ICardRepository cardRepository, IOfflineCardRepository offlineCardRepository, IOfflineService offlineService, ICommentRepository commentRepository, IAttachmentRepository attachmentRepository, ISessionStateManager sessionStateManager, IMoveCardService moveCardService)
            : base(cardRepository, sessionStateManager)
        {
            _moveCardService = moveCardService;
            _offlineCardRepository = offlineCardRepository;
            _messageService = messageService;
            _reachabilityManager = reachabilityManager;
            _api = api;
            _taskBoardService = taskBoardService;
            _offlineService = offlineService;
            _commentRepository = commentRepository;
            _attachmentRepository = attachmentRepository;
        }

        /// <summary>
        /// Returns cached cards plus freshly fetched ones, so the result holds cached cards first
        /// and remote cards after them, not in the order of ids.
        /// </summary>
        public async Task<List<Card>> Get(List<BoardCardIdentityComposition> ids, List<Board> boards, ActionContext actionContext)
        {
            var cards = new List<Card>();

            // If we have connection we use the server to query cards by Ids
            if (_reachabilityManager.HasConnection)
            {
                // Only cards not already held in session state are requested from the server;
                // cards that are held come from the local cache.
                var missingCardIds = ids.Where(i => !_sessionStateManager.HasCard(actionContext.SessionState, i.CardId, i.BoardId)).ToList();
                // Ids already in session state are read from the cache; only the rest go to the
                // server, so with three ids of which one is held, one comes from the cache and two
                // from the API.
                cards = await _cardRepository.GetByIdAsync(ids.Except(missingCardIds).ToList(), actionContext);
                var remoteCards = await _api.GetCards(missingCardIds, actionContext);
                // A null or empty server answer leaves only the cached cards in the result.
                if (remoteCards != null && remoteCards.Count > 0)
                {
                    foreach (var card in remoteCards)
                    {
                        // Each remote card is finished against the given boards before it is
                        // returned.
                        await CardHelper.CompleteRemoteBootstrapAsync(card, boards, this, null, _api, actionContext);
                        cards.Add(card);
                    }
                }
            }
            else
            {
                // Offline, every requested id is answered from the cache, and cards absent there
                // are simply not in the list.
                cards = await _cardRepository.GetByIdAsync(ids, actionContext);
            }

            return cards;
        }

        public async Task<Card> Get(Board board, long cardId, ActionContext actionContext)
        {
            // The server is asked only when online and the card is not already in session state;
            // otherwise the cache answers, and a card missing from the cache is returned as
            // null.
            if (_reachabilityManager.HasConnection && !_sessionStateManager.HasCard(actionContext.SessionState, cardId, board.Id))
            {
                var card = await _api.GetCard(board.Id, cardId, actionContext);
                // base.Save stores the fetched card without triggering the parent-taskboard
                // refresh of the overridden Save.
                await base.Save(card, board, actionContext);

                log.Debug("Get completed for cardId {0} from API.", card.Id);

                return card;
            }

            var localCard = await _cardRepository.GetAsync(cardId, actionContext);
            log.Debug("Get completed for cardId {0} from Cache.", cardId);

            return localCard;
        }

        /// <summary>
        /// Cache-only lookup that never contacts the server, whatever the connection state.
        /// </summary>
        public async Task<Card> Get(long cardId, ActionContext actionContext)
        {
            return await _cardRepository.GetAsync(cardId, actionContext);
        }

        public async Task<Card> GetParentTaskboardCard(long boardId, long taskBoardId, ActionContext actionContext)
        {
            var card = await _cardRepository.GetParentTaskboardCardAsync(boardId, taskBoardId, actionContext);
            return card;
        }

        public async Task<List<OfflineCard>> GetOfflineCards(ActionContext actionContext)
        {
            var cards = await _offlineCardRepository.GetAllAsync(actionContext);

            return cards;
        }

        public async Task DeleteOfflineCard(long id, ActionContext actionContext)
        {
            await _offlineCardRepository.DeleteAsync(id, actionContext);
        }

        /// <summary>
        /// Replays a queued offline card, choosing the task-card Add when a parent card was stored
        /// with it.
        /// </summary>
        public async Task<CardSaveResponse> SaveCardAsync(OfflineCard offlineCard, Board board, ActionContext actionContext)
        {
            // Add would queue the card again while offline.
            if (!_reachabilityManager.HasConnection)
                return new CardSaveResponse(0, SaveResponseType.OfflineSucceeded, string.Empty);

            // The offline record's own id is not used here; the caller deletes or updates the
            // queued entry based on the returned response.
            return offlineCard.TaskBoardParentCard == null
                ? await Add(offlineCard.Card, board, actionContext)
                : await Add(offlineCard.Card, board, offlineCard.TaskBoardParentCard, actionContext);
        }

        /// <summary>
        /// The offline queue is append-only, so a card the server refused for good is logged and
        /// dropped instead of being sent again on every sync.
        /// </summary>
        public async Task UpdateOfflineAsync(long id, SaveResponseType responseType, string message, ActionContext actionContext)
        {
            log.Warn("Offline card {0} ended with {1}: {2}", id, responseType, message);
            // Deleting the record removes it from the queue so later syncs do not see it.
            await _offlineCardRepository.DeleteAsync(id, actionContext);
        }

        /// <summary>
        /// Only JalvaLixAPIException is turned into a response; any other exception from the move
        /// propagates to the caller.
        /// </summary>
        public async Task<CardSaveResponse> MoveCardAsync(CardMove move, ActionContext actionContext)
        {
            try
            {
                await _moveCardService.MoveCard(move.CardId, move.LaneId, move.Position, move.BoardId, move.WipOverrideComment, actionContext);
                return new CardSaveResponse(move.CardId, SaveResponseType.Succeeded, string.Empty);
            }
            catch (JalvaLixAPIException jalvaLixAPIException)
            {
                return ProcessJalvaLixApiException(jalvaLixAPIException, move.CardId);
            }
        }

        /// <summary>
        /// Deletes on the server first, then removes the card and its related local data.
        /// </summary>
        public async Task DeleteCard(Board board, long? taskBoardId, long cardId, ActionContext actionContext)
        {
            Throw.IfNull(() => board);

            // A board-level card whose server copy is already gone is treated as deleted, so local
            // cleanup still runs; for a task card any API error stops the method before local data
            // is touched.
            if (!taskBoardId.HasValue)
            {
                try
                {
                    await _api.DeleteCard(board.Id, cardId, actionContext);
                }
                catch (JalvaLixAPIException apiException)
                {
                    if (!ExceptionMessageHelper.IsCardNotFoundException(apiException))
                    {
                        throw;
                    }
                }
            }
            else
            {
                await _api.DeleteTaskBoardCard(board.Id, taskBoardId.Value, cardId, actionContext);
                // The parent card's counts and its taskboard view change once a task is removed,
                // so they are fetched again.
                await RefreshParentTaskboardCard(board, taskBoardId.Value, actionContext);
            }

            var comments = await _commentRepository.GetByCardIdAsync(cardId, actionContext);
            var attachments = await _attachmentRepository.GetByCardIdAsync(cardId, actionContext);

            // Comments and attachments are deleted by id; a null result from either repository
            // just skips that step.
            if (comments != null)
            {
                log.Debug("Deleting local comments for card [{0}]", cardId);
                await _commentRepository.DeleteAsync(comments.Select(c => c.Id), actionContext);
            }

            if (attachments != null)
            {
                log.Debug("Deleting local attachments for card [{0}]", cardId);
                await _attachmentRepository.DeleteAsync(attachments.Select(c => c.Id), actionContext);
            }

            await _offlineService.DeleteCardData(cardId, actionContext);
            // The card row goes last, after all data that refers to it.
            await _cardRepository.DeleteAsync(cardId, actionContext);
        }

        public async Task DeleteTaskCards(long boardId, long taskBoardId, ActionContext actionContext)
        {
            await _cardRepository.DeleteTaskCardsAsync(boardId, taskBoardId, actionContext);
        }

        /// <summary>
        /// Adds a board-level card; task cards must use the overload that takes the parent card.
        /// </summary>
        public async Task<CardSaveResponse> Add(Card card, Board board, ActionContext actionContext)
        {
            try
            {
                Throw.IfAnyNull(() => card, () => board);

                // A non-zero Id means the card came from the server, so only new cards (Id 0) may
                // be added.
                if (card.Id != 0)
                    throw new ArgumentException("Cannot add a card that already exists.");

                if (card.BoardId < 1)
                    throw new ArgumentException(StringUtility.Format("Cannot add a card with a Board Id of {0}", card.BoardId));

                // A ParentTaskboardId of 0 or less counts as no taskboard; any positive value is
                // rejected here.
                if(card.ParentTaskboardId.HasValue)
                {
                    if(card.ParentTaskboardId.Value > 0)
                        throw new InvalidOperationException("Should not call Add without TaskBoard Parent Card for task cards.");
                }

                if (string.IsNullOrEmpty(card.Title))
                    throw new ArgumentException("Cannot add a card with an empty title.");

                // Offline, the card is queued with a white colour and the response carries id 0,
                // since no server id exists yet.
                if (!_reachabilityManager.HasConnection)
                {
                    card.Color = "#ffffff";
                    await _offlineCardRepository.AddAsync(new OfflineCard { Card = card }, actionContext);
                    return new CardSaveResponse(0, SaveResponseType.OfflineSucceeded, string.Empty);
                }

                // The copy is prepared for the server, so InitializeRemote does not change the
                // caller's card.
                var cardCopy = card.Copy();
                CardHelper.InitializeRemote(cardCopy, actionContext);

                try
                {
                    CardAddResult result;

                    // A WIP override comment, when present, selects the API call that sends it
                    // with the card.
                    if (string.IsNullOrEmpty(cardCopy.UserWipOverrideComment))
                        result = await _api.AddCardLite(cardCopy, actionContext);
                    else
                        result = await _api.AddCardWithWipOverrideLite(cardCopy, actionContext);

                    if (result == null)
                    {
                        log.Error("Unable to process AddCard result.");
                        // The response uses the caller's card.Id, which is 0 for a new card.
                        return new CardSaveResponse(card.Id, SaveResponseType.Failed, string.Empty);
                    }

                    // The server returns the whole target lane; saving all its cards keeps the
                    // cached positions of neighbours correct after the insert.
                    var cards = result.Lane.Cards.ToList();
                    await Save(cards, board, actionContext);

                    // The new server-assigned id is returned; the card passed in still has Id 0.
                    return new CardSaveResponse(result.CardId, SaveResponseType.Succeeded, string.Empty);
                }
                catch (JalvaLixAPIException jalvaLixAPIException)
                {
                    // WIP-limit and not-found errors become responses here; other exceptions are
                    // logged at both levels and rethrown.
                    return ProcessJalvaLixApiException(jalvaLixAPIException, card.Id);
                }
                catch (Exception exception)
                {
                    log.Error(exception);
                    throw;
                }
            }
            catch (Exception exception)
            {
                log.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// Adds a task card under taskBoardParentCard, creating the parent's taskboard on the
        /// server if it has none yet.
        /// </summary>
        public async Task<CardSaveResponse> Add(Card card, Board board, Card taskBoardParentCard, ActionContext actionContext)
        {
            try
            {
                Throw.IfAnyNull(() => card, () => board, () => taskBoardParentCard);

                if (card.Id != 0)
                    throw new ArgumentException("Cannot add a card that already exists.");

                if (card.BoardId < 1)
                    throw new ArgumentException(StringUtility.Format("Cannot add a card with a Board Id of {0}", card.BoardId));

                if (string.IsNullOrEmpty(card.Title))
                    throw new ArgumentException("Cannot add a card with an empty title.");

                // The lane title names the taskboard lane the task goes into, so it cannot be
                // empty.
                if (string.IsNullOrEmpty(card.LaneTitle))
                    throw new ArgumentException("Cannot add a task card with an empty lane title.");

                if (!_reachabilityManager.HasConnection)
                {
                    card.Color = "#ffffff";
                    // The parent card is queued with the task so SaveCardAsync can pick this
                    // overload on replay.
                    await _offlineCardRepository.AddAsync(new OfflineCard { Card = card, TaskBoardParentCard = taskBoardParentCard }, actionContext);
                    return new CardSaveResponse(0, SaveResponseType.OfflineSucceeded, string.Empty);
                }

                var cardCopy = card.Copy();
                CardHelper.InitializeRemote(cardCopy, actionContext);

                try
                {
                    // The lane title is lowercased before being put into the task payload.
                    var taskCard = TaskCardMap.ToTaskCard(cardCopy, cardCopy.LaneTitle.ToLower());
                    CardResponseDto result;

                    try
                    {
                        result = await _api.CreateTask(taskBoardParentCard.Id, taskCard, actionContext);
                    }
                    catch (JalvaLixAPIException jalvaLixAPIException)
                    {
                        // A NotFound answer means the parent card is gone, reported as
                        // CardNotFound with an explanatory message instead of a generic failure.
                        if (jalvaLixAPIException.ResponseCode == ResponseCode.NotFound)
                        {
                            return new CardSaveResponse(cardCopy.Id, SaveResponseType.CardNotFound, "Parent Card could not be found. Has it been deleted?");
                        }

                        // Rethrowing with "throw jalvaLixAPIException" resets the stack trace; the
                        // outer catch then turns the exception into a response.
                        throw jalvaLixAPIException;
                    }

                    // A missing result or taskboard in the answer is reported as Failed with no
                    // message.
                    if (result?.taskboard == null)
                    {
                        log.Error("Unable to process Create Task result.");
                        return new CardSaveResponse(card.Id, SaveResponseType.Failed, string.Empty);
                    }

                    // The taskboard id arrives as a string; a value that is not a whole number
                    // throws FormatException, which is logged and rethrown.
                    var taskboardId = long.Parse(result.taskboard.id);

                    // Chalk up the CurrentTaskBoardId if it is not already set
                    if (!taskBoardParentCard.CurrentTaskBoardId.HasValue || taskBoardParentCard.CurrentTaskBoardId <= 0)
                    {
                        taskBoardParentCard.CurrentTaskBoardId = taskboardId;
                        await _cardRepository.SaveAsync(taskBoardParentCard, actionContext);
                    }

                    // Refreshing uses the server's taskboard id, which works even when the parent
                    // card had no taskboard before this call.
                    await RefreshParentTaskboardCard(board, taskboardId, actionContext);

                    // The created task's id also arrives as a string and is parsed into the
                    // response.
                    return new CardSaveResponse(long.Parse(result.id), SaveResponseType.Succeeded, string.Empty);
                }
                catch (JalvaLixAPIException jalvaLixAPIException)
                {
                    return ProcessJalvaLixApiException(jalvaLixAPIException, card.Id);
                }
                catch (Exception exception)
                {
                    log.Error(exception);
                    throw;
                }
            }
            catch (Exception exception)
            {
                log.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// Empties session state only; cached cards stay and are reused by later reads.
        /// </summary>
        public void Clear(ActionContext actionContext)
        {
            log.Debug("Clear called.");
            _sessionStateManager.RemoveAllCards(actionContext.SessionState);
        }

        public Task Clear(long cardId, ActionContext actionContext)
        {
            // ToList snapshots the board keys so the dictionary can change inside RemoveCards
            // while the loop runs; the card is removed under every board in session state.
            foreach (var boardId in actionContext.SessionState.Cards.Keys.ToList())
            {
                _sessionStateManager.RemoveCards(actionContext.SessionState, boardId, new List<long> { cardId });
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Sends the update to the server and, after a lane change, closes the gap left in the old
        /// lane of the cache.
        /// </summary>
        public async Task<CardUpdateResponse> Update(Card card, Board board, ActionContext actionContext)
        {
            if (card.Id == 0)
            {
                throw new ApplicationException("Cannot update card with card ID value of 0.");
            }

            Throw.IfNull(() => board);

            // The cached card is read before the update is saved, so its LaneId and Index are
            // still the old ones.
            var oldCard = await _cardRepository.GetAsync(card.Id, actionContext);
            var response = await PostCardUpdateToApi(card, board, actionContext);

            // On any failure response the cache is left as PostCardUpdateToApi left it and no
            // reindexing happens.
            if (response.ResponseType == SaveResponseType.Succeeded)
            {
                // A successful update of a card that was not in the cache throws here.
                Throw.IfNull(() => oldCard);

                // Only a move to another lane shifts the old lane; a change within the same lane
                // is left as saved.
                if (oldCard.LaneId != response.Card.LaneId)
                {
                    var cards = await _cardRepository.GetByLaneIdsAsync(new List<long>
                    {
                        oldCard.LaneId
                    }, board.Version, actionContext);

                    if (cards != null && cards.Count > 0)
                    {
                        //now fix to be shifted cards that have to be properly reordered
                        var movedCards = cards.Where(c => c.Index >= oldCard.Index).ToList();
                        if (movedCards.Any())
                        {
                            foreach (var c in movedCards)
                                c.Index--;

                            await _cardRepository.SaveAsync(movedCards, actionContext);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// After the usual save, a task card also refreshes its taskboard's parent card.
        /// </summary>
        public override async Task Save(Card card, Board board, ActionContext actionContext)
        {
            await base.Save(card, board, actionContext);

            if (card.ParentTaskboardId.HasValue && card.ParentTaskboardId.Value > 0)
            {
                await RefreshParentTaskboardCard(board, card.ParentTaskboardId.Value, actionContext);
            }
        }

        public override async Task Save(List<Card> cards, Board board, ActionContext actionContext)
        {
            //first save loaded cards
            await base.Save(cards, board, actionContext);

            if (cards != null && cards.Count > 0)
            {
                // then process taskboards
                var taskboardIds = cards.Where(c => c.ParentTaskboardId.HasValue && c.ParentTaskboardId.Value > 0)
                                        .Select(c => c.ParentTaskboardId);

                foreach (var taskBoardId in taskboardIds)
                    await RefreshParentTaskboardCard(board, taskBoardId.Value, actionContext);
            }
        }

        /// <summary>
        /// Raises the cached comment count by one and publishes the new count to listeners.
        /// </summary>
        public async Task CommentAdded(long cardId, ActionContext actionContext)
        {
            var card = await _cardRepository.GetAsync(cardId, actionContext);

            if (card == null)
            {
                // A card missing from the cache aborts the call instead of creating a card.
                throw new ApplicationException("Unable to retrieve card after Comment was added. Did the User delete the Card while offline comments were being synced?");
            }

            card.CommentsCount++;
            await _cardRepository.SaveAsync(card, actionContext);

            // The publish is started without waiting for it to finish.
            _messageService.PublishAsync(new CommentsCountMessage(this, card.CommentsCount, card.Id));
        }

        /// <summary>
        /// Adds count to the cached attachment count, so a negative count lowers it, then publishes
        /// the new total.
        /// </summary>
        public async Task AttachmentsChanged(long cardId, int count, ActionContext actionContext)
        {
            var card = await _cardRepository.GetAsync(cardId, actionContext);

            if (card == null)
            {
                throw new ApplicationException("Unable to retrieve card after Attachment was added. Did the User delete the Card while offline attachments were being synced?");
            }

            card.AttachmentsCount += count;
            await _cardRepository.SaveAsync(card, actionContext);

            _messageService.PublishAsync(new AttachmentsCountMessage(this, card.AttachmentsCount, card.Id));
        }

        public void Purge(ActionContext actionContext)
        {
            _cardRepository.Purge(actionContext);
        }

        /// <summary>
        /// Sends a copy of the card to the matching update call and saves the server's version of
        /// the card in the cache.
        /// </summary>
        private async Task<CardUpdateResponse> PostCardUpdateToApi(Card card, Board board, ActionContext actionContext)
        {
            var cardCopy = card.Copy();
            CardHelper.InitializeRemote(cardCopy, actionContext);

            try
            {
                CardUpdateResult result;

                // Task cards (positive ParentTaskboardId) use the taskboard update calls; each
                // kind of card has a plain and a WIP-override variant.
                if (cardCopy.ParentTaskboardId.HasValue && cardCopy.ParentTaskboardId.Value > 0)
                {
                    if (string.IsNullOrEmpty(cardCopy.UserWipOverrideComment))
                        result = await _api.UpdateTaskBoardCard(cardCopy.BoardId, cardCopy, actionContext);
                    else
                        result = await _api.UpdateTaskBoardCardWithWipOverride(cardCopy.BoardId, cardCopy, actionContext);
                }
                else
                {
                    if (string.IsNullOrEmpty(cardCopy.UserWipOverrideComment))
                        result = await _api.UpdateCard(cardCopy.BoardId, cardCopy, actionContext);
                    else
                        result = await _api.UpdateCardWithWipOverride(cardCopy.BoardId, cardCopy, actionContext);
                }

                // The overridden Save runs here, so updating a task card also refreshes its parent
                // card.
                await Save(result.CardDTO, board, actionContext);

                var saveResponse = new CardSaveResponse(card.Id, SaveResponseType.Succeeded, string.Empty);
                return new CardUpdateResponse(result.CardDTO, saveResponse);
            }
            catch (JalvaLixAPIException jalvaLixAPIException)
            {
                var saveResponse = ProcessJalvaLixApiException(jalvaLixAPIException, card.Id);
                // On failure the response carries the caller's unchanged card in place of a server
                // copy.
                return new CardUpdateResponse(card, saveResponse);
            }
            catch (Exception exception)
            {
                log.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// Maps an API error to a response: a required WIP override comment comes first, then
        /// card-not-found, and anything else is logged as an error and reported as Failed.
        /// </summary>
        private static CardSaveResponse ProcessJalvaLixApiException(JalvaLixAPIException exc, long cardId)
        {
            if (exc.ResponseCode == ResponseCode.WipOverrideCommentRequired)
            {
                log.Debug(exc);
                return new CardSaveResponse(cardId, SaveResponseType.WipOverrideCommentRequired, exc.Message);
            }
            
            if (ExceptionMessageHelper.IsCardNotFoundException(exc))
            {
                log.Debug(exc);
                // The friendly message helper supplies the text shown for not-found and general
                // failures.
                return new CardSaveResponse(cardId, SaveResponseType.CardNotFound, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(exc));
            }

            log.Error(exc);

            return new CardSaveResponse(cardId, SaveResponseType.Failed, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(exc));
        }

        /// <summary>
        /// Reloads a taskboard's parent card from the server and rebuilds the taskboard view;
        /// nothing happens if the parent is not cached or the server returns no card.
        /// </summary>
        private async Task RefreshParentTaskboardCard(Board board, long taskBoardId, ActionContext actionContext)
        {
            Throw.IfNull(() => board);

            var parentCard = await _cardRepository.GetParentTaskboardCardAsync(board.Id, taskBoardId, actionContext);

            if (parentCard != null)
            {
                // Counts on the parent change when tasks change, so the cached copy is replaced
                // with the server's.
                var card = await _api.GetCard(parentCard.BoardId, parentCard.Id, actionContext);
                
                if (card != null)
                {
                    // base.Save is used so this refresh does not start another refresh through the
                    // overridden Save.
                    await base.Save(card, board, actionContext);

                    // Have to manually remove the task board from the sessionstate until simplication of the SessionStateManagement takes place
                    _sessionStateManager.RemoveTaskBoard(actionContext.SessionState, board.Id, taskBoardId);

                    // Build "Project" View
                    await _taskBoardService.Get(board, taskBoardId, actionContext);
                }
            }
        }
    }
}
