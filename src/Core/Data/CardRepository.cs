/*
 * Reads and deletes Card records stored as CardBlob rows in SQLite, on top of the generic
 * Repository base. Each query gets a connection through GetConnectionAsync with the caller's
 * ActionContext. It then selects CardBlob rows by board, lane or taskboard columns and
 * deserializes each row into a Card with ObjectSerializer. The table name comes from the CardBlob
 * type name, and filter values are passed as positional parameters. Most readers turn an
 * InvalidOperationException into an empty list or null instead of letting it propagate.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace JalvaLix.Core.Data
{
	public class CardRepository : Repository<Card, CardBlob>, ICardRepository 
	{
		public CardRepository () : base ()
		{
		}

		/// <summary>
		/// Only the CardId of each composition is used, and a null from the base GetAsync becomes
		/// an empty list, so callers never get null here.
		/// </summary>
		public async Task<List<Card>> GetByIdAsync (List<BoardCardIdentityComposition> ids, ActionContext actionContext)
		{
			return await GetAsync(ids.Select(i => i.CardId), actionContext) ?? new List<Card>();
		}

		public async Task<List<Card>> GetByBoardIdAsync (long boardId, int boardVersion, ActionContext actionContext)
		{
			log.Debug("GetByBoardId called for boardId {0}.", boardId);

			SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext);

			var cards = new List<Card>();

			try {
				// The BoardVersion >= filter keeps only cards at or after the given board version;
				// for example, version 5 skips rows stored with version 4.
				string sql = string.Format("SELECT * FROM {0} WHERE BoardId = ? AND BoardVersion >= ?", 
						typeof(CardBlob).Name);
				var cardBlobs = await conn.QueryAsync<CardBlob>(sql, boardId, boardVersion);
				cardBlobs.ForEach(cb => cards.Add(ObjectSerializer.DeserializeObject<Card>(cb)));
				
				return cards;
			} catch (InvalidOperationException) {
				// no results from query
				log.Debug("No cards found for boardId {0}.", boardId);
				return cards;
			}
		}

		public async Task<List<Card>> GetByLaneIdsAsync (List<long> laneIds, int boardVersion, ActionContext actionContext)
		{
			log.Debug("GetByLaneIdsAsync called");

			SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext);

			var cards = new List<Card>();

			try {
				// Lane ids are spliced into the IN clause as text, while boardVersion stays a
				// bound parameter because it is the only ? in the statement.
				string sql = string.Format("SELECT * FROM {0} WHERE LaneId IN ({1}) and BoardVersion >= ?", typeof(CardBlob).Name, laneIds.AsCommaSeparatedList());
				var cardBlobs = await conn.QueryAsync<CardBlob>(sql, boardVersion);
				cardBlobs.ForEach(cb => cards.Add(ObjectSerializer.DeserializeObject<Card>(cb)));

				return cards;
			} catch (InvalidOperationException) {
				// No results from query
				log.Debug("No cards found when calling GetByLaneIdsAsync");
				return cards;
			}
		}

		public async Task<Card> GetParentTaskboardCardAsync (long boardId, long taskBoardId, ActionContext actionContext)
		{
			log.Debug("GetParentTaskboardCardAsync called for board {0} taskboard {1}.", boardId, taskBoardId);

			SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext);

			try {
				string sql = string.Format ("SELECT * FROM {0} WHERE BoardId = ? and CurrentTaskBoardId = ?",
					typeof (CardBlob).Name);
				var cardBlobs = await conn.QueryAsync<CardBlob> (sql, boardId, taskBoardId);

				// More than one matching row makes SingleOrDefault throw
				// InvalidOperationException, which the catch below turns into a null result.
				Card card = cardBlobs == null ? null : ObjectSerializer.DeserializeObject<Card> (cardBlobs.SingleOrDefault ());
				return card;
			} catch (InvalidOperationException) {
				// no results from query
				log.Debug("No {0} found for boardId {1} and taskboardId {2}.", typeof(Card).Name, boardId, taskBoardId);
				return null;
			}
		}

		public async Task<List<Card>> GetTaskCardsAsync (long boardId, long taskBoardId, ActionContext actionContext)
		{
			log.Debug("GetTaskCardsAsync called for board {0} taskboard {1}.", boardId, taskBoardId);

			SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext);
			string sql = string.Format("SELECT * FROM {0} WHERE BoardId = ? and ParentTaskBoardId = ?", 
				typeof(CardBlob).Name);
			var cardBlobs = await conn.QueryAsync<CardBlob>(sql, boardId, taskBoardId);

			var cards = new List<Card>();
			cardBlobs.ForEach(cb => cards.Add(ObjectSerializer.DeserializeObject<Card>(cb)));
			// Unlike the other list readers, no matches yields null instead of an empty list.
			return cards.Count > 0 ? cards : null;
		}

		public async Task DeleteTaskCardsAsync (long boardId, long taskBoardId, ActionContext actionContext)
		{
			log.Debug("Deleting Task Cards for taskBoardId {0} on board {1}", taskBoardId, boardId);

			SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext);
			var sql = string.Format("DELETE FROM {0} WHERE ParentTaskBoardId = ? AND BoardId = ?", 
				typeof(CardBlob).Name);

			// Arguments follow the placeholder order in the statement: taskboard first, then
			// board.
			await conn.ExecuteAsync(sql, taskBoardId, boardId);
		}
	}
}
