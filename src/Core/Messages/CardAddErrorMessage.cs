/*
 * TinyMessenger message carrying its sender and a text set once in the constructor, for card add
 * errors.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CardAddErrorMessage : TinyMessageBase
    {
        public CardAddErrorMessage(object sender, string messageText) : base(sender)
        {
            MessageText = messageText;
        }

        public string MessageText { get; private set; }
    }
}
