using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
    public class AddCardViewModel : ICardPropertyViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly ICardService _cardService;
        private readonly IBoardService _boardService;
        private readonly IMessageService _messageService;
        private readonly ICardValidationService _cardValidationService;
        private readonly IReachabilityManager _reachabilityManager;
        private readonly IAssignedCardService _assignedCardsService;
        private readonly ISecurityService _securityService;
        private Lane _defaultLane;
        private long whenLastCardAdded;
        private bool _isBoardAddCard;

        /// <summary>
        /// Task-board overload: requires a parent card and lane; a missing parent task board is
        /// replaced by TaskBoard.Default.
        /// </summary>
        public AddCardViewModel(BoardLite boardLite, Card taskBoardParentCard, TaskBoard parentTaskBoard, Lane taskBoardLane, UserContext userContext)
            : this(boardLite, userContext, taskBoardLane)
        {
            Throw.IfAnyNull(() => taskBoardParentCard, () => taskBoardLane);
            TaskBoardParentCard = taskBoardParentCard;
            ParentTaskBoard = parentTaskBoard ?? TaskBoard.Default();
        }
        /// <summary>
        /// Board overload: the full board is already present, so Initialize skips loading it and
        /// does not auto-assign the current user.
        /// </summary>
        public AddCardViewModel(Board board, Lane defaultLane, UserContext userContext)
            : this(defaultLane, userContext)
        {
            Throw.IfAnyNull(() => board, () => defaultLane, () => userContext);
            Board = board;
            _isBoardAddCard = true;

        }

        public AddCardViewModel(BoardLite boardLite, UserContext userContext, Lane defaultLane = null)
            : this(defaultLane, userContext)
        {
            Throw.IfAnyNull(() => boardLite, () => userContext);
            BoardLite = boardLite;
        }

        /// <summary>
        /// All constructors end up here; services come from the TinyIoC container, so they must be
        /// registered before any view model is built.
        /// </summary>
        private AddCardViewModel(Lane defaultLane, UserContext userContext)
        {
            _cardService = TinyIoCContainer.Current.Resolve<ICardService>();
            _boardService = TinyIoCContainer.Current.Resolve<IBoardService>();
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            _cardValidationService = TinyIoCContainer.Current.Resolve<ICardValidationService>();
            _assignedCardsService = TinyIoCContainer.Current.Resolve<IAssignedCardService>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
            _securityService = TinyIoCContainer.Current.Resolve<ISecurityService>();
            _defaultLane = defaultLane;
            UserContext = userContext;
        }


        public bool IsDirty { get; set; }

        ///<summary>
        /// Card container for a given card
        /// </summary>
        public Card Card { get; set; }

        ///<summary>
        /// Board
        /// </summary>
        public Board Board { get; set; }
        /// <summary>
        /// Board summary view model
        /// </summary>
        public BoardLite BoardLite { get; set; }
        /// <summary>
        /// The parent card this card should be added as a child of
        /// </summary>
        public Card TaskBoardParentCard { get; set; }
        /// <summary>
        /// TaskBoard the TaskBoardParentCard is on
        /// </summary>
        public TaskBoard ParentTaskBoard { get; set; }
        /// <summary>
        /// Indicates if the card has been fully loaded by the ViewModel
        /// </summary>
        public bool IsCardLoaded { get; set; }
        public UserContext UserContext { get; set; }

        public void Initialize()
        {
            // Start of the loading overlay, delivered before the load begins so that the stop
            // sent once the details are loaded cannot come first.
            _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
            TaskUtility.RunAsync(async () =>
            {
                Throw.IfAnyNull(() => UserContext, () => UserContext.User);
                Throw.IfNullOrEmpty(() => UserContext.User.DateFormat);

                //If the board is null, attempt to properly load
                //the board for a popup day of card creation (considered a null/boardlite card add)
                //if bad connection, use the boardlite... can't load board if we can't connect
                if (Board == null)
                {
                    // Loads the full board if it exists locally or a connection is available;
                    // otherwise a board built from BoardLite with IsLoaded false is used, which
                    // skips card type and local initialization below.
                    if (await _boardService.Exists(BoardLite.Id, new ActionContext(UserContext)) || _reachabilityManager.HasConnection)
                        Board = await _boardService.Get(BoardLite.Id, new ActionContext(UserContext));
                    else
                        Board = new Board { Id = BoardLite.Id, Title = BoardLite.Title, IsLoaded = false };
                }
                
                // A card set beforehand is kept and only has its board, type, assignment and lane
                // fields updated.
                if (Card == null)
                    Card = new Card { Priority = PriorityType.Normal, DateFormat = UserContext.User.DateFormat };

                Card.BoardId = Board.Id;
                Card.BoardTitle = Board.Title;

                if (Board.IsLoaded)
                {
                    // Task cards and regular cards can have different default types on the board.
                    var isTaskCard = (null != TaskBoardParentCard);
                    var defaultCardType = Board.GetDefaultCardType(isTaskCard);
                    if (defaultCardType != null)
                    {
                        Card.Type = defaultCardType;
                        Card.TypeId = defaultCardType.Id;
                        Card.TypeName = defaultCardType.Name;
                        Card.TypeColorHex = defaultCardType.ColorHex;
                        Card.TypeIconPath = defaultCardType.IconPath;
                    }

                    Card.InitializeLocal(Board, new ActionContext(UserContext));
                }

                // Only for BoardLite or task-board adds: the current user is pre-assigned when the
                // board grants them the assigned-to-card permission; any earlier assignments are
                // replaced.
                if (!_isBoardAddCard)
                {
                    //Initialize User assignments
                    //Determine if the user can initiate card assignments
                    Card.AssignedUsers = new List<AssignedUserInfo>();
                    List<User> usersAssignedToCard = _securityService.GetUsersHavingPermission(BoardAction.AssignedToCard, Board);
                    if (usersAssignedToCard.Any(usersAreUser))
                        Card.AssignedUsers.Add(new AssignedUserInfo(UserContext.User.Id));
                }

                //TaskBoards
                if (ParentTaskBoard != null && !ParentTaskBoard.IsNew)
                {
                    Card.ParentTaskboardId = ParentTaskBoard.Id;
                }

                // The default lane overrides any lane set by InitializeLocal.
                if (_defaultLane != null)
                {
                    Card.LaneId = _defaultLane.Id;
                    Card.LaneTitle = _defaultLane.Title;
                }
                IsCardLoaded = true;
                _messageService.PublishAsync(new AddCardDetailsLoadedMessage(this, true, string.Empty));
            }, OnAddCardDetailsInitializeException);
        }

        /// <summary>
        /// Reports failure so the screen stops waiting for the details to load.
        /// </summary>
        void OnAddCardDetailsInitializeException(Exception exc)
        {
            _messageService.PublishAsync(new AddCardDetailsLoadedMessage(this, false, string.Empty));
        }

        public async Task AddCard()
        {
            // Guards against double taps: calls within 300 ms of the previous one are ignored.
            // Environment.TickCount64 does not wrap, as the int TickCount does after about 24.9 days.
            var sinceLastCardAdded = TimeSpan.FromMilliseconds(Environment.TickCount64 - whenLastCardAdded);
            if (sinceLastCardAdded.TotalMilliseconds < 300)
            {
                log.Info(string.Format("Hold on cowboy. Skip double-tapped AddCard. (~{0:f0}ms.)", sinceLastCardAdded.TotalMilliseconds));
                return;
            }
            whenLastCardAdded = Environment.TickCount64;
            ICardValidator cardValidator = UserContext.BoardProfile.GetValidator(Card);
            string validationText = cardValidator.ValidateForSave(Card);
            CardSaveResponse saveResponse;

            if (Card.IsNew)
            {
                saveResponse = TaskBoardParentCard == null ? await _cardService.Add(Card, Board, UserContext.ToActionContext()) : await _cardService.Add(Card, Board, TaskBoardParentCard, UserContext.ToActionContext());
            }
            else
            {
                var updateResponse = await _cardService.Update(Card, Board, UserContext.ToActionContext());
                saveResponse = new CardSaveResponse(Card.Id, updateResponse.ResponseType, updateResponse.Message) { Card = updateResponse.Card };
            }

            // The screen asks for a reason and then adds again with it.
            if (saveResponse.ResponseType == SaveResponseType.WipOverrideCommentRequired)
            {
                _messageService.PublishAsync(new CardAddWipViolationMessage(this, saveResponse.Message));
                return;
            }

            if (saveResponse.IsError)
            {
                validationText = string.Format("Error Adding Card:\n{0}", string.Join("\n", saveResponse.ServiceErrors));
            }

            Card cardToPublish = null;
            // IsValidToPost replaces validationText, so text from ValidateForSave is dropped here;
            // a failed save keeps its error text.
            if (!saveResponse.IsError && Card.IsValidToPost(out validationText, !_isBoardAddCard))
            {
                if (String.IsNullOrWhiteSpace(validationText))
                {
                    var result = saveResponse;
                    _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
                    cardToPublish = result.Card ?? Card;
                    var message = new CardAddedMessage<Card>(this, cardToPublish);
                    _messageService.PublishAsync(message);
                    _messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Add));
                }
                else
                {
                    validationText = "Error Adding Card:\n" + validationText;

                }
            }
            // Runs on every other path, including after a successful add, so CardOperationFailedMessage
            // is published with the added card and an empty text as well.
            _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
            _messageService.PublishAsync(new CardOperationFailedMessage<Card, CardValidationMessage>(this, cardToPublish, new CardValidationMessage(validationText, true)));
        }

        /// <summary>
        /// Validates the card has a title set
        /// </summary>
        public bool AddCardValidated { get { return Card != null && !string.IsNullOrWhiteSpace(Card.Title); } }

        /// <summary>
        /// Attempts the prompt the user for discarding their card only if the user has made changes to the card.  Use this for App Menu requests to navigate to a new screen.
        /// </summary>
        /// <param name="dirtyAction">The action to take if the card has changes</param>
        /// <param name="cleanAction">The action to take if the card has not been updated</param>
        public void ShowCardDirtyMessage(Action dirtyAction, Action cleanAction)
        {
            // The chosen action runs on a background thread, so any UI work inside it has to be
            // marshalled by the caller.
            TaskUtility.Run(() =>
                {
                    if (IsDirty)
                    {
                        dirtyAction();
                    }
                    else
                    {
                        cleanAction();
                    }
                });
        }

        bool assignedUsersAreUser(AssignedUserInfo u)
        {
            if (u.Id == UserContext.User.Id) 
                return true; 

            return false; 
        } 

        bool usersAreUser(User u) 
        {
            if (u.Id == UserContext.User.Id) 
                return true; 
            
            return false; 
        } 

    }
}
