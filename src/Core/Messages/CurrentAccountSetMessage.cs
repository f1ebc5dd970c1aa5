/*
 * Announces by type alone that the current account was set; it carries only the sender.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class CurrentAccountSetMessage : TinyMessageBase
	{
		public CurrentAccountSetMessage(object sender) : base(sender)
		{
		}
	}
}
