/*
 * Result of a card update: the new board version, the card and its subscription.
 */
namespace JalvaLix.Core.Domain
{
    public class CardUpdateResult
    {
        public CardUpdateResult()
        {
        }

		public long BoardVersion { get; set; }

		public Card CardDTO { get; set; }

	    public UserSubscription CardSubscription { get; set; }
	}
}
