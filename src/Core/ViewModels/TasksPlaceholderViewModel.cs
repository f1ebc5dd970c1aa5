/*
 * Wraps a card for a task placeholder, exposing its task board card count and replacing the card
 * with a fresh copy from ICardService.
 */
using System;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Core.ViewModels
{
	public class TasksPlaceholderViewModel
    {
		readonly ICardService _cardService;

        public TasksPlaceholderViewModel(Card card)
        {
			Card = card;
			// Resolved from the global TinyIoC container, so ICardService must be registered
			// before construction.
			_cardService = TinyIoC.TinyIoCContainer.Current.Resolve<ICardService>();
        }

		public Card Card { get; private set; }

		public int TaskBoardTotalCards 
		{
			// A card with no count reads as 0.
			get { return Card.TaskBoardTotalCards.HasValue ? Card.TaskBoardTotalCards.Value : 0; }
		}

		public async Task RefreshCard(UserContext userContext)
		{
			// Need to reload the card to get any changes to the task board status
			Card = await _cardService.Get(Card.Id, userContext.ToActionContext());
		}
    }
}
