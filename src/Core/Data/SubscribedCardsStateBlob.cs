/*
 * Binds ValueBlob to MyCardsState for the subscribed-cards state, adding no members.
 */
using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.Data
{
	public class SubscribedCardsStateBlob : ValueBlob<MyCardsState>
	{
		public SubscribedCardsStateBlob ()
		{
		}
	}
}
