/*
 * Card repository with queries by board, by lane ids and by task board, plus lookup by
 * BoardCardIdentityComposition; the board and lane queries also take a boardVersion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface ICardRepository : IRepository<Card>
	{
        Task<List<Card>> GetByBoardIdAsync (long boardId, int boardVersion, ActionContext actionContext);
        Task<List<Card>> GetByLaneIdsAsync(List<long> laneIds, int boardVersion, ActionContext actionContext);
        /// <summary>
        /// A task board's parent card and its task cards are both addressed by board id plus task
        /// board id.
        /// </summary>
        Task<Card> GetParentTaskboardCardAsync (long boardId, long taskBoardId, ActionContext actionContext);
		Task<List<Card>> GetTaskCardsAsync (long boardId, long taskBoardId, ActionContext actionContext);
		Task DeleteTaskCardsAsync (long boardId, long taskBoardId, ActionContext actionContext);
		/// <summary>
		/// The cached cards with these card ids; empty when none is cached.
		/// </summary>
		Task<List<Card>> GetByIdAsync (List<BoardCardIdentityComposition> ids, ActionContext actionContext);
	}
}
