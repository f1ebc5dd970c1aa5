using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface ICardConnectionsRepository : IRepository<CardConnections>
	{
	}
}
