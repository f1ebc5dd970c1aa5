/*
 * TinyMessenger message holding only its sender; subscribers act on its type.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class ReloadCardCommentsMessage : TinyMessageBase
    {
        public ReloadCardCommentsMessage(object sender) : base(sender) { }
    }
}
