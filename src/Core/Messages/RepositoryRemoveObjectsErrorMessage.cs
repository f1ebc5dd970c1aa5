/*
 * Carries the error text from a failed repository removal of objects; the text is set once, by the
 * constructor.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class RepositoryRemoveObjectsErrorMessage : TinyMessageBase
	{
		public RepositoryRemoveObjectsErrorMessage(object sender, string messageText) : base(sender)
		{
			this.MessageText = messageText;
		}

		public string MessageText { get; private set; }
	}
}
