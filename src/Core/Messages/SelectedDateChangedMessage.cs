/*
 * A signal with only a sender; its type alone says that the selected date changed.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class SelectedDateChangedMessage : TinyMessageBase
	{
		public SelectedDateChangedMessage(object sender) : base(sender)
		{
		}
	}
}
