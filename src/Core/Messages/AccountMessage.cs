/*
 * Messenger message carrying a text that is fixed at construction; AccountsViewModel publishes it
 * with user-facing strings.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class AccountMessage : TinyMessageBase
	{
		public AccountMessage(object sender, string text) : base(sender)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}	
}
