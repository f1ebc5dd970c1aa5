/*
 * Adds two lookups over the BoardBlob table that only consider rows with CardsLoaded = 1, so
 * callers can find the boards whose cards are already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using SQLite;

namespace JalvaLix.Core.Data
{
	public class BoardRepository : Repository<Board, BoardBlob>, IBoardRepository
	{
		public BoardRepository()
		{
			
		}

		public async Task<List<long>> GetAllCachedIdsAsync(ActionContext actionContext)
		{
			log.Debug("GetAllCachedIdsAsync called for {0}.", typeof(Board).Name);

			var db = await GetConnectionAsync(actionContext);
			// The table name comes from the BoardBlob type name, and only Id is selected, so the
			// other fields of the returned objects are left unfilled.
			var query = string.Format("SELECT Id FROM {0} WHERE CardsLoaded = 1", typeof(BoardBlob).Name);
			var boardCache = await db.QueryAsync<BoardBlob>(query);

			return boardCache.Select(b => b.Id).ToList();
		}

		public async Task<bool> HasCardsAsync(long boardId, ActionContext actionContext)
		{
			var db = await GetConnectionAsync(actionContext);
			var query = string.Format("SELECT Id FROM {0} WHERE CardsLoaded = 1 AND Id = ?", typeof(BoardBlob).Name);
			var boardCache = await db.QueryAsync<BoardBlob>(query, boardId);
			// True if at least one row matches that Id with CardsLoaded set.
			return boardCache.Any();
		}
	}
}
