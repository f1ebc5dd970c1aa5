using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// Card rules of the board in use; every card is checked with the card validator.
	/// </summary>
	public class BoardProfile
	{
		public BoardProfile()
		{
		}

		public ICardValidator GetValidator(Card card)
		{
			return new CardValidator();
		}
	}
}
