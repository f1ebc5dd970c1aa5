/*
 * Drives a card-details screen by resolving card, message, security, validation, assigned-card and
 * subscribed-card services from the TinyIoC container, then holding the card, its board, task
 * board and user context. Initialize, Save and Delete report their outcome only by publishing
 * messages through the message service and return nothing to the caller. Save validates rest dates
 * before calling the card service and picks one message per outcome. Delete removes the card, any
 * cards on its own task board, and their assigned and subscribed entries, then refreshes the
 * parent task count.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;

using TinyIoC;
#endregion

namespace JalvaLix.Core.ViewModels
{
	public class CardDetailsViewModel : ObservableBase, ICardPropertyViewModel
	{
		private readonly ICardService _cardService;
		private readonly IMessageService _messageService;
		private readonly ISecurityService _securityService;
		private readonly ICardValidationService _cardValidationService;

		private readonly IAssignedCardService _asssignedCardsService;
		private readonly ISubscribedCardService _subscribedCardsService;

		public CardDetailsViewModel(Card card, Board board, TaskBoard taskBoard, UserContext userContext)
		{
			_cardService = TinyIoCContainer.Current.Resolve<ICardService>();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_securityService = TinyIoCContainer.Current.Resolve<ISecurityService>();
			_cardValidationService = TinyIoCContainer.Current.Resolve<ICardValidationService>();

			_asssignedCardsService = TinyIoCContainer.Current.Resolve<IAssignedCardService>();
			_subscribedCardsService = TinyIoCContainer.Current.Resolve<ISubscribedCardService>();


			Card = card;
			Board = board;
			ParentTaskBoard = taskBoard;
			UserContext = userContext;

			// Computed once here, so later changes to Board or UserContext through their setters
			// do not update CanDelete.
			CanDelete = _securityService.HasPermission(UserContext.User, BoardAction.DeleteCard, Board);
		}

		public bool IsDirty { get; set; }

		public Card Card { get; set; }

		public Board Board { get; set; }
		public TaskBoard ParentTaskBoard { get; set; }

		public bool CanDelete { get; private set; }
        
        public UserContext UserContext { get; set; }

	    public void Initialize()
	    {
	        // Guards Card before Card.Id is read for the log line.
	        Throw.IfNull(() => Card);
            

            log.Debug("Initialize started for Card {0}.", Card.Id);
            // Starts the loading overlay and then reports the details as loaded with an empty
            // message.
            _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));

            _messageService.Publish(new CardDetailsLoadedMessage(this, true, String.Empty));
	    }

        public async Task Save()
		{
			ICardValidator cardValidator = _cardValidationService.ValidateRestDates(Card);
			// A validator whose Field is RestDates signals a rest-date problem; the update is
			// skipped and a Failed response carrying the validator's message and card is published
			// instead.
			if (cardValidator.Field == CardProperty.RestDates)
			{
				string message = cardValidator.Message;
				CardUpdateResponse response = new CardUpdateResponse
				{
					ResponseType = SaveResponseType.Failed,
					SaveMessage = message,
					Card = cardValidator.Card
				};
				_messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Update, response));
				return;
			}
			CardUpdateResponse response2 = await _cardService.Update(Card, Board, new ActionContext(UserContext));
			// A successful update that completes a check-in publishes only the check-in message,
			// not a save message.
			if (response2.ResponseType == SaveResponseType.Succeeded && response2.Card.CheckinStatus == CheckinStatus.Completed)
			{
				_messageService.PublishAsync(new CardCheckinMessage(this, response2.Card));
				return;
			}
			SaveResponseType responseType = response2.ResponseType;
			// Any response other than CheckedOut, whether succeeded without check-in or failed,
			// goes out as an update save message.
			if (responseType != SaveResponseType.CheckedOut)
			{
				_messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Update, response2));
				return;
			}
			_messageService.PublishAsync(new CardCheckoutMessage(this, response2));
		}

		public async Task Delete()
		{
			ActionContext context = new ActionContext(UserContext);
			await _cardService.DeleteCard(Board, Card.ParentTaskboardId, Card.Id, context);
			await _asssignedCardsService.TryRemove(Card, context);
			await _subscribedCardsService.TryRemove(Card, context);
			if (Card.CurrentTaskBoardId.HasValue)
			{
				// The task cards are fetched before DeleteTaskCards runs so that their ids are
				// still known for cleaning assigned and subscribed entries afterwards.
				List<Card> cards = await _cardService.GetTaskCards(Card.BoardId, Card.CurrentTaskBoardId.Value, context);
				await _cardService.DeleteTaskCards(Card.BoardId, Card.CurrentTaskBoardId.Value, context);
				if (cards != null && cards.Any())
				{
					List<Card> taskCards = cards;
					List<long> cardIds = taskCards.Select((Card c) => c.Id).ToList();
					await _asssignedCardsService.TryRemove(cardIds, context);
					await _subscribedCardsService.TryRemove(cardIds, context);
				}
			}
			if (Card.ParentTaskboardId.HasValue)
			{
				Card parent = await _cardService.GetParentTaskboardCard(Card.BoardId, Card.ParentTaskboardId.Value, context);
				// A parent with no TaskBoardTotalCards value is reported as having 0 tasks.
				_messageService.PublishAsync(new TasksCountMessage(this, (!parent.TaskBoardTotalCards.HasValue) ? 0 : parent.TaskBoardTotalCards.Value, parent.Id));
			}
            _messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Delete));
		}

		public void ShowCardDirtyMessage(Action dirtyAction, Action cleanAction)
		{
			TaskUtility.Run(delegate
			{
				// IsDirty is read when the delegate runs, not when this method is called.
				if (IsDirty)
				{
					dirtyAction.Invoke();
				}
				else
				{
					cleanAction.Invoke();
				}
			});
		}

	    private static readonly ILog log = LogManager.GetLogger(typeof(CardDetailsViewModel));
	}
}
