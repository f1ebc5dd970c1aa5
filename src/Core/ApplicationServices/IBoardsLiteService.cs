/*
 * Declares access to lightweight BoardLite entries filtered by BoardAction, plus a recent-boards
 * list that is cleared per UserContext or updated with a Board.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IBoardsLiteService : ILocalCacheStorage
	{
		Task<List<BoardLite>> GetAll (BoardAction action, ActionContext actionContext);
		Task<BoardLite> Get (long id, ActionContext actionContext);
	    Task<List<BoardLite>> Get(List<long> ids, ActionContext actionContext);

		Task ClearRecentBoards (UserContext userContext);

		Task UpdateRecentBoards (ActionContext actionContext, Board board);
	}
}
