/*
 * A signal message with no payload beyond its sender; subscribers react to its type alone.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class ChangeToolBarButtonMessage : TinyMessageBase
	{
		public ChangeToolBarButtonMessage(object sender) : base(sender)
		{
		}
	}
}
