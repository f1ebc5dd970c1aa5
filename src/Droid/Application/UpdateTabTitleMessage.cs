/*
 * Immutable messenger message that carries a card details tab, a count and a card id alongside its
 * sender. All three are fixed in the constructor and exposed read-only.
 */
using TinyMessenger;

namespace JalvaLix.Droid.Application
{
    public class UpdateTabTitleMessage : TinyMessageBase
    {
        private readonly CardDetailsTab tab;
        private readonly int count;
        private readonly long cardId;

        public UpdateTabTitleMessage(object sender, CardDetailsTab tab, int count, long cardId) : base(sender)
        {
            this.count = count;
            this.tab = tab;
            this.cardId = cardId;
        }

        public CardDetailsTab Tab { get { return tab; } }
        public int Count { get { return count; } }
        public long CardId { get { return cardId; } }
    }
}
