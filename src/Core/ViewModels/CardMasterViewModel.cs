/*
 * Loads one card's board and card, plus the card's parent task board and connected boards when
 * they apply. Initialize and UpdateCardInfo each run UpdateCardInfoImpl in the background through
 * TaskUtility.RunAsync and publish a result message. Failures go to a handler that publishes the
 * same message type with Success false and a readable text. Initialize also sets Initialized,
 * while UpdateCardInfo also publishes a loading-overlay Stop. The Board, Card, TaskBoard and
 * ConnectedBoards properties hold the state that the load writes and that AllowTasks and
 * AllowConnections read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
    public class CardMasterViewModel
    {
        #region private props

        private static readonly ILog log = LogManager.GetLogger(typeof(CardMasterViewModel));

        readonly ITaskBoardService _taskBoardService;
        readonly ICardService _cardService;
        readonly IBoardService _boardService;
        readonly IMessageService _messageService;
        readonly IBoardsLiteService _boardLiteService;

        readonly long _cardId;
        readonly long _boardId;
        readonly UserContext _userContext;

        #endregion

        #region ctor

        public CardMasterViewModel(long cardId, long boardId, UserContext userContext)
        {
            // Services are resolved from the global container at construction, so they must be
            // registered before this view model is created.
            _taskBoardService = TinyIoC.TinyIoCContainer.Current.Resolve<ITaskBoardService>();
            _cardService = TinyIoC.TinyIoCContainer.Current.Resolve<ICardService>();
            _boardService = TinyIoC.TinyIoCContainer.Current.Resolve<IBoardService>();
            _messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
            _boardLiteService = TinyIoC.TinyIoCContainer.Current.Resolve<IBoardsLiteService>();

            _boardId = boardId;
            _cardId = cardId;
            _userContext = userContext;
        }

        #endregion

        #region props

        public Card Card { get; private set; }
        public Board Board { get; private set; }
        public TaskBoard TaskBoard { get; private set; }

        /// <summary>
        /// Assigned only when the card has connected cards. Otherwise it is left alone: it stays
        /// null on the first load, or keeps the earlier list after an update.
        /// </summary>
        public List<BoardLite> ConnectedBoards { get; private set; }

        /// <summary>
        /// Becomes true only after the first successful load. UpdateCardInfo never changes it.
        /// </summary>
        public bool Initialized { get; private set; }

        public bool AllowTasks
        {
            get
            {
                // Stays false until both Board and Card have loaded, and a card that is a child of
                // a taskboard cannot host tasks.
                return (Board != null && Card != null && Board.EnableTaskBoards && !CardHelper.IsChildOfTaskboard(Card));
            }
        }

        public bool AllowConnections
        {
            get
            {
                return (Board != null && Card != null && BoardHelper.ConnectionsEnabled(Board) && !CardHelper.IsChildOfTaskboard(Card));
            }
        }

        #endregion

        #region public methods

        public void Initialize()
        {
            TaskUtility.RunAsync(async () =>
            {
                // This check runs inside the action passed to RunAsync, whose second argument is
                // the failure handler.
                Throw.IfAnyNull(() => _userContext, () => _userContext.User);
                
                log.Debug(StringUtility.FormatSafely("CardMasterViewModel Initializing with user [{0}], CardId [{1}], BoardId [{2}]", _userContext.User.Username, _cardId, _boardId));

                await UpdateCardInfoImpl();

                // Set before publishing, so subscribers that react to the message already see
                // Initialized as true.
                Initialized = true;
                _messageService.Publish(new CardMasterLoadedMessage(this, true));

            }, HandleCardMasterLoadedException);
        }

        public void UpdateCardInfo()
        {
            TaskUtility.RunAsync(async () =>
            {
                Throw.IfAnyNull(() => _userContext, () => _userContext.User);

                log.Debug(StringUtility.FormatSafely("CardMasterViewModel Updating with user [{0}], CardId [{1}], BoardId [{2}]", _userContext.User.Username, _cardId, _boardId));

                await UpdateCardInfoImpl();

                // Ends the Start overlay that UpdateCardInfoImpl published. This is reached only
                // when the load succeeds.
                _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
                _messageService.Publish(new CardMasterUpdatedMessage(this, true));

            }, HandleCardMasterUpdatedException);
        }

        /// <summary>
        /// The board is fetched first because the card lookup needs it. A null result throws
        /// ApplicationException, which sends the caller's RunAsync into its failure handler and
        /// publishes Success false.
        /// </summary>
        async Task UpdateCardInfoImpl()
        {
            var actionContext = _userContext.ToActionContext();

            _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
            Board = await _boardService.Get(_boardId, actionContext);

            if (Board == null)
            {
                throw new ApplicationException("Board cannot be null.");
            }

            Card = await _cardService.Get(Board, _cardId, actionContext);

            if (Card == null)
            {
                throw new ApplicationException("Card cannot be null.");
            }

            // Fetches only when the helper marks the card as a taskboard child and
            // ParentTaskboardId is positive. For example, a null or 0 id skips the fetch and
            // leaves TaskBoard unchanged.
            if (CardHelper.IsChildOfTaskboard(Card) && Card.ParentTaskboardId != null && Card.ParentTaskboardId > 0)
            {
                TaskBoard = await _taskBoardService.GetLite(Board, Card.ParentTaskboardId.Value, actionContext);

                if (TaskBoard == null)
                {
                    throw new ApplicationException("TaskBoard cannot be null.");
                }
            }

            if (CardHelper.HasConnectedCards(Card))
            {
                // Builds a fresh action context here instead of reusing the actionContext local.
                ConnectedBoards = await _boardLiteService.Get(Card.CardDrillThroughBoardIds.ToList(), _userContext.ToActionContext());
            }
        }


        #endregion

        #region private methods

        void HandleCardMasterLoadedException(Exception exception)
        {
            // Uses the exception's friendly message when there is one, and otherwise the fixed
            // default text.
            _messageService.Publish(new CardMasterLoadedMessage(this, false, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(exception, "An error occurred while loading the Card Details.")));
        }

        void HandleCardMasterUpdatedException(Exception exception)
        {
            _messageService.Publish(new CardMasterUpdatedMessage(this, false, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(exception, "An error occurred while loading the Card Details.")));
        }

        #endregion
    }
}
