/*
 * TinyMessenger message carrying its sender and a read-only text, set at construction, for card
 * add WIP violations.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CardAddWipViolationMessage : TinyMessageBase
    {
        public CardAddWipViolationMessage(object sender, string messageText) : base(sender)
        {
            MessageText = messageText;
        }

        public string MessageText { get; private set; }
    }
}
