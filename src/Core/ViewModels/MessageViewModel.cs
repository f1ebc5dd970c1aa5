/*
 * Immutable view model holding a full message text and an optional formatted version, which is
 * null when not supplied.
 */
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
	public class MessageViewModel
	{
		public MessageViewModel (string fullMessage, string formattedMessage = null)
		{
			Message = fullMessage;
			FormattedMessage = formattedMessage;
		}

		public string Message { get; private set; }

		public string FormattedMessage { get; private set; }
	}
}
