/*
 * Repository for CardConnections records, inheriting all behaviour from the generic Repository
 * base.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class CardConnectionsRespository : Repository<CardConnections, CardConnectionsBlob>, ICardConnectionsRepository
	{
		public CardConnectionsRespository()
		{
		}
	}
}
