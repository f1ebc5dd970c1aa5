/*
 * Binds IdentityBlob to CardStatistics under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class CardStatisticsBlob : IdentityBlob<long, CardStatistics>
	{
		public CardStatisticsBlob ()
		{
		}
	}
}
