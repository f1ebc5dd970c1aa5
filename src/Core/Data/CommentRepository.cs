/*
 * Loads and deletes the comments that belong to one card in the calling user's database. Each
 * comment is stored as a serialized CommentBlob row that carries a CardId column.
 */
using JalvaLix.Core.Domain;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Data {
	public class CommentRepository : Repository<Comment, CommentBlob>, ICommentRepository{	

		public CommentRepository () {

		}

		/// <summary>
		/// Returns null rather than an empty list when the card has no comment rows, so callers
		/// must check for null. Each matching row's JSON bytes are turned back into a Comment.
		/// </summary>
		public async Task<List<Comment>> GetByCardIdAsync(long cardId,ActionContext actionContext) {
			log.Debug("GetByCardIdAsync called for {0}.",cardId);
			SQLiteAsyncConnection connection = await GetConnectionAsync(actionContext);
			string queryString = string.Format("SELECT * FROM {0} WHERE CardId = ?",typeof(CommentBlob).Name);
			List<CommentBlob> cbs = await connection.QueryAsync<CommentBlob>(queryString, cardId);
			List<Comment> attachments = new List<Comment>();
			cbs.ForEach(cb => attachments.Add(cb.DeserializeObject<Comment>()));

			return attachments.Count > 0 ? attachments : null;
		}

		public async Task DeleteByCardIdAsync(long cardId, ActionContext actionContext) {
			log.Debug("DeleteByCardIdAsync called for {0}.",cardId);
			var connection = await GetConnectionAsync(actionContext);
			string queryString = string.Format("DELETE FROM {0} WHERE CardId = ?",typeof(CommentBlob).Name);
			await connection.ExecuteAsync(queryString, cardId);
		}
	}
}
