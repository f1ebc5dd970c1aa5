/*
 * TinyMessenger message carrying only its sender; subscribers act on its type alone.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class AddCameraAttachmentMessage : TinyMessageBase
    {
        public AddCameraAttachmentMessage(object sender) : base(sender) { }
    }
}
