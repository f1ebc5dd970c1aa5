/*
 * A sender-only TinyMessenger message that asks listeners to clear recent boards.
 */
namespace JalvaLix.Core.Messages
{
    public class ClearRecentBoardsMessage : TinyMessenger.TinyMessageBase
    {
        public ClearRecentBoardsMessage(object sender)
            : base(sender)
        { }
    }
}
