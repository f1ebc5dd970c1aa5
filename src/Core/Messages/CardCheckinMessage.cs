using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Published when a saved card comes back checked in.
	/// </summary>
	public class CardCheckinMessage : TinyMessageBase
	{
		public CardCheckinMessage(object sender, Card card) : base(sender)
		{
			Card = card;
		}

		public Card Card { get; private set; }
	}
}
