/*
 * Attachment message that also carries a local file path and a file name, passing the sender and
 * attachment to AttachmentMessage.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    public class ViewAttachmentMessage : AttachmentMessage
    {
        public ViewAttachmentMessage(object sender, Attachment attachment, string localFilePath, string fileName) : base(sender, attachment)
        {
            LocalFilePath = localFilePath;
            FileName = fileName;
        }

        public string LocalFilePath { get; set; }
        public string FileName { get; set; }
    }
}
