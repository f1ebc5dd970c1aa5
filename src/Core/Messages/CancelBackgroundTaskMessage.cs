/*
 * Carries only its sender through TinyMessenger; subscribers react to its type alone.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CancelBackgroundTaskMessage : TinyMessageBase
    {
        public CancelBackgroundTaskMessage(object sender) : base(sender) { }
    }
}
