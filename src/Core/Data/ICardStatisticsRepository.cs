using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface ICardStatisticsRepository : IRepository<CardStatistics>
	{
	}
}
