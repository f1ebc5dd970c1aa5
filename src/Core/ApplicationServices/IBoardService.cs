/*
 * Declares board access backed by a local cache. It covers fetching one or many boards, archive
 * lanes and cached ids, as well as refreshing the cache and updating it after a card move.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IBoardService : ILocalCacheStorage
	{
		/// <summary>
		/// includeCards and invalidateCache both default to false, so a plain call passes false for
		/// each.
		/// </summary>
		Task<Board> Get (long boardId, ActionContext actionContext, bool includeCards = false, bool invalidateCache = false);
		Task<List<Board>> Get(List<long> boardIds, ActionContext actionContext);
	    Task<List<long>> GetAllCachedIds(ActionContext actionContext);

        Task<List<Lane>> GetArchive (Board board, ActionContext actionContext);

		Task<Board> RefreshCache(long boardId, ActionContext actionContext, bool includeCards = false);
	    Task<List<Board>> RefreshCache(List<long> boardIds, ActionContext actionContext);

	    Task<bool> Exists(long boardId, ActionContext actionContext);

		Task<bool> HasCards(long boardId, ActionContext actionContext);

		/// <summary>
		/// Takes the MoveCardState together with the board whose cache is updated.
		/// </summary>
		Task UpdateCacheAfterCardMove (MoveCardState state, Board board, ActionContext actionContext);

		void Purge(ActionContext actionContext);
		
		bool IsArchiveLoaded(Board board, ActionContext actionContext);
	}
}
