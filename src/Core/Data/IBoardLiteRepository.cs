/*
 * BoardLite repository that adds lookup by a list of ids and a query for recent boards.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface IBoardLiteRepository : IRepository<BoardLite> 
	{
        Task<List<BoardLite>> GetAsync(List<long> ids, ActionContext actionContext);
		Task<List<BoardLite>> GetAllRecentBoardsAsync (ActionContext actionContext);
	}
}
