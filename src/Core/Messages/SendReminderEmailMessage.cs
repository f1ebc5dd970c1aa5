/*
 * TinyMessenger message that carries its sender and whether a reminder email was sent.
 */
using JalvaLix.Core.Messages;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class SendReminderEmailMessage : TinyMessageBase
	{
		public SendReminderEmailMessage (object sender, bool success) : base (sender)
		{
			Success = success;
		}

		public bool Success { get; private set; }
	}
}
