/*
 * Outcome of a card long press: success flag, plus new and previous selected card ids.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	public class CardLongPressedResult
	{
		public bool SelectionSuccessful { get; set; }
		public long? SelectedCardId { get; set; }
		public long? PreviouslySelectedCardId { get; set; }
	}
}
