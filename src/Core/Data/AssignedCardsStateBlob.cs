/*
 * Binds ValueBlob to MyCardsState for the assigned-cards state, adding no members.
 */
using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.Data
{
	public class AssignedCardsStateBlob : ValueBlob<MyCardsState>
	{
		public AssignedCardsStateBlob ()
		{
		}
	}
}
