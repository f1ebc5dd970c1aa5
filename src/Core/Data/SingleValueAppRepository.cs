/*
 * Stores a TValue by wrapping it in a TBlob row and reads it back as the first row from GetAll or
 * GetAllAsync, with matching sync and async paths over the base class's connections.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace JalvaLix.Core.Data {
	public class SingleValueAppRepository<TValue, TBlob> : AppRepositoryBase<TValue, TBlob>, ISingleValueAppRepository<TValue>
		where TValue : new()
		where TBlob : ValueBlob<TValue>, new() {

		public SingleValueAppRepository() {}

		public void Save(TValue obj) {
			log.Debug("Save {0} called.", typeof(TValue).Name);
			var blob = new TBlob();
			blob.Initialize(obj);

			using (var conn = GetConnection()) {
				// InsertOrReplace overwrites a row that has the same primary key, so repeated
				// saves can replace the stored row instead of adding rows.
				conn.InsertOrReplace(blob);
			}
		}

		public async Task SaveAsync(TValue obj) {
			log.Debug("SaveAsync {0} called.", typeof(TValue).Name);
			var blob = new TBlob();
			blob.Initialize(obj);

			var connection = await GetConnectionAsync();
			await connection.InsertOrReplaceAsync(blob);
		}

		public async Task<bool> ExistsAsync() {
			var list = await GetAllAsync();
			return list.Count > 0;
		}

		public TValue Get() {
			log.Debug("Get called for {0}.", typeof(TValue).Name);
			var list = GetAll();
			// An empty table yields default(TValue), which is null for reference types.
			return list.FirstOrDefault();
		}

		public async Task<TValue> GetAsync() {
			log.Debug("GetAsync called for {0}.", typeof(TValue).Name);
			var list = await GetAllAsync();
			return list.FirstOrDefault();
		}

		public async Task DeleteAsync() {
			log.Debug("DeleteAsync called for {0}.", typeof(TValue).Name);
			await RemoveWithExceptionHandlingAsync(async () => {
				var connection = await GetConnectionAsync();
				// DeleteAll is synchronous, so it runs on a worker thread while holding the
				// underlying connection's lock for the whole delete.
				await Task.Factory.StartNew(() => {
					var conn = connection.GetConnection();
					using (conn.Lock()) {
						return conn.DeleteAll<TBlob>();
					}
				});
			});
		}
	}
}
