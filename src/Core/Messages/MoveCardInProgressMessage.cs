/*
 * Messenger payload with a single flag saying whether a card move is in progress.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class MoveCardInProgressMessage : TinyMessageBase
    {
        public MoveCardInProgressMessage(object sender, bool isInProgress) : base(sender)
        {
            IsInProgress = isInProgress;
        }

        public bool IsInProgress { get; private set; }
    }
}
