/*
 * Base for messages about one attachment. ToString prints the concrete type name and the
 * attachment id, as MessageService does when it logs publishing, and it throws if Attachment is
 * null.
 */
namespace JalvaLix.Core.Messages
{
	using Domain;
	using TinyMessenger;

	public abstract class AttachmentMessage : TinyMessageBase
	{
		protected AttachmentMessage(object sender, Attachment attachment) : base(sender)
		{
			this.Attachment = attachment;
		}

		public Attachment Attachment { get; private set; }

		public override string ToString()
		{
			return string.Format("[{0}: AttachmentId={1}]", this.GetType().Name, Attachment.Id);
		}
	}
}
