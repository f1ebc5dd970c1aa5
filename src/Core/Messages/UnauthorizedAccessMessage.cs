/*
 * TinyMessenger message for unauthorized access whose Text always comes from
 * Strings.UnauthorizedAccess.
 */
using JalvaLix.Core.Messages;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class UnauthorizedAccessMessage : TinyMessageBase
	{
		public UnauthorizedAccessMessage (object sender) : base (sender)
		{
		}

		public string Text { get { return Strings.UnauthorizedAccess; } }
	}
}
