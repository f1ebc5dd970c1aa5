/*
 * Stateless AttachmentMessage subclass whose constructor passes sender and attachment unchanged to
 * the base constructor.
 */
using JalvaLix.Core.Domain;


namespace JalvaLix.Core.Messages
{
    public class FetchAttachmentCompletedMessage : AttachmentMessage
	{
        public FetchAttachmentCompletedMessage( object sender, Attachment attachment ) : base( sender, attachment )
		{}
	}
}
