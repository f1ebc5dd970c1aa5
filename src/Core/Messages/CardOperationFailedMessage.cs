using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Published when a card operation ends, with the card (null when none was saved) and the
	/// validation text to show.
	/// </summary>
	public class CardOperationFailedMessage<T1, T2> : TinyMessageBase
	{
		public CardOperationFailedMessage(object sender, T1 card, T2 validation) : base(sender)
		{
			Card = card;
			Validation = validation;
		}

		public T1 Card { get; private set; }

		public T2 Validation { get; private set; }
	}
}
