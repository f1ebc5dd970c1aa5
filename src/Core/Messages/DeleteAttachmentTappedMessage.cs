/*
 * Adds no members of its own; the constructor passes the sender and attachment to the
 * AttachmentMessage base.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    public class DeleteAttachmentTappedMessage : AttachmentMessage
    {
        public DeleteAttachmentTappedMessage ( object sender, Attachment attachment ) : base ( sender, attachment )
        {
        }
    }
}
