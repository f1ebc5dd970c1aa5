/*
 * Repository for CardStatistics records, all behaviour coming from the generic base.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class CardStatisticsRespository : Repository<CardStatistics, CardStatisticsBlob>, ICardStatisticsRepository
	{
		public CardStatisticsRespository()
		{
		}
	}
}
