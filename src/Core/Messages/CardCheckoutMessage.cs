using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Published when a save is refused because the card is checked out.
	/// </summary>
	public class CardCheckoutMessage : TinyMessageBase
	{
		public CardCheckoutMessage(object sender, CardUpdateResponse response) : base(sender)
		{
			Response = response;
		}

		public CardUpdateResponse Response { get; private set; }
	}
}
