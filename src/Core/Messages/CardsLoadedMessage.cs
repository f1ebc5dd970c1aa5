/*
 * TinyMessenger message with only a sender; its type is the whole signal.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class CardsLoadedMessage : TinyMessageBase
	{
		public CardsLoadedMessage(object sender) : base(sender) { }
	}
}
