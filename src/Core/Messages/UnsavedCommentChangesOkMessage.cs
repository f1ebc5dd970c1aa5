/*
 * Defines a TinyMessenger message type that carries nothing beyond its sender.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class UnsavedCommentChangesOkMessage : TinyMessageBase
	{
		public UnsavedCommentChangesOkMessage(object sender) : base(sender)
		{
		}
	}
}
