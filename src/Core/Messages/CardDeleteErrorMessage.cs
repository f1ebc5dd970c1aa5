/*
 * A TinyMessenger message, carrying its sender, that signals a card deletion error.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class CardDeleteErrorMessage : TinyMessageBase
	{
		public CardDeleteErrorMessage (object sender) : base (sender)
		{
		}
	}
}
