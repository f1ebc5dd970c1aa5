/*
 * Subclass that adds no state; its constructor only hands sender and attachment to
 * AttachmentMessage.
 */
using JalvaLix.Core.Domain;


namespace JalvaLix.Core.Messages
{
	public class EditAttachmentMessage : AttachmentMessage
	{
	    public EditAttachmentMessage( object sender, Attachment attachment ) : base( sender, attachment )
		{}
	}
}
