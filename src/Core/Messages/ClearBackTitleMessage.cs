/*
 * A payload-free message; receiving this type is itself the whole signal.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class ClearBackTitleMessage : TinyMessageBase
	{
		public ClearBackTitleMessage(object sender) : base(sender)
		{
		}
	}
}
