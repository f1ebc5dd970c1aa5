/*
 * A payload-free message that subscribers match by type to show the edit activity.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class ShowEditActivityMessage : TinyMessageBase
	{
		public ShowEditActivityMessage(object sender) : base(sender)
		{
		}
	}
}
