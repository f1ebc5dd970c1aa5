/*
 * Board repository that adds the ids of cached boards and a check whether a board has cards.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface IBoardRepository : IRepository<Board> 
	{
        Task<List<long>> GetAllCachedIdsAsync(ActionContext actionContext);
        Task<bool> HasCardsAsync(long boardId, ActionContext actionContext);
	}
}
