using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Published after a card was added, with the added card.
	/// </summary>
	public class CardAddedMessage<T> : TinyMessageBase
	{
		public CardAddedMessage(object sender, T card) : base(sender)
		{
			Card = card;
		}

		public T Card { get; private set; }
	}
}
