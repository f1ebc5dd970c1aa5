/*
 * Messenger payload saying that the card with the given id was selected or deselected. It holds
 * only the id and the flag, and ToString prints both.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CardToggledMessage : TinyMessageBase
    {
        public CardToggledMessage(object sender, long cardId, bool selected) : base(sender)
        {
            CardId = cardId;
            Selected = selected;
        }

        public long CardId { get; private set; }
        public bool Selected { get; private set; }

        public override string ToString()
        {
            return string.Format("[{0}: CardId={1} Selected={2}]", GetType().Name, CardId, Selected);
        }
    }
}
