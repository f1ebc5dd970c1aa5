using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.Data
{
	public interface ISubscribedCardsStateRepository : ISingleValueRepository<MyCardsState>
	{
	}
}
