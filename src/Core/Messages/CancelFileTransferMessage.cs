/*
 * Payload-free TinyMessenger message; only the sender travels with it.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CancelFileTransferMessage : TinyMessageBase
    {
        public CancelFileTransferMessage(object sender) : base(sender) { }
    }
}
