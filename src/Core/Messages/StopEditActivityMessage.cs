/*
 * A payload-free message that subscribers match by type to stop the edit activity.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class StopEditActivityMessage : TinyMessageBase
	{
		public StopEditActivityMessage(object sender) : base(sender)
		{
		}
	}
}
