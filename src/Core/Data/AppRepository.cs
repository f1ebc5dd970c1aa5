/*
 * Stores TValue objects in SQLite by wrapping each one in a TBlob row keyed by its long Id, and
 * turns rows back into objects through ObjectSerializer. Every operation first awaits the
 * inherited GetConnectionAsync. Queries address the table named after the TBlob type. Deletes run
 * inside the inherited RemoveWithExceptionHandlingAsync.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using SQLite;

namespace JalvaLix.Core.Data {
	public class AppRepository<TValue, TBlob> : AppRepositoryBase<TValue, TBlob>, IAppRepository<TValue>
		where TValue : IId<long>, new()
		where TBlob : IdentityBlob<long, TValue>, new()
	{
		public AppRepository() { }

		public async Task<bool> ExistsAsync(long id)
		{
			var connection = await GetConnectionAsync();
			var query = string.Format("SELECT * from {0} where id = {1}", typeof (TBlob).Name, id);
			var results = await connection.QueryAsync<TBlob>(query);
			// A null result and an empty result both count as absent.
			return results != null && results.Count > 0;
		}

		public async Task SaveAsync(TValue obj)
		{
			var blob = new TBlob();
			blob.Initialize(obj);
			var connection = await GetConnectionAsync();
			log.Debug("SaveAsync {0} called for {1}.", typeof(TValue).Name, obj.Id);
			// Insert-or-replace keys on the primary key, so saving the same Id twice leaves one
			// row holding the latest state.
			await connection.InsertOrReplaceAsync(blob);
		}

		public async Task<TValue> GetAsync(long id)
		{
			log.Debug("GetAsync {0} called for {1}.", id, typeof(TValue).Name);
			var connection = await GetConnectionAsync();
			TBlob obj;
			try
			{
				obj = await connection.GetAsync<TBlob>(id);
			}
			catch (InvalidOperationException)
			{
				log.Debug("Get default {0} value complete for {1}.", typeof(TValue).Name, id);
				return default(TValue);
			}
			return ObjectSerializer.DeserializeObject<TValue>(obj);
		}

		public async Task<List<TValue>> GetAsync(IEnumerable<long> ids)
		{
			// For example, ids 4, 9 and 12 give the clause "IN (4,9,12)", which fetches all three
			// rows in one query.
			var stringIds = ids.AsCommaSeparatedList();
			log.Debug("GetAsync {0} called for {1}.", stringIds, typeof(TValue).Name);
			var connection = await GetConnectionAsync();
			var query = string.Format("SELECT * FROM {0} WHERE Id IN ({1})", typeof(TBlob).Name, stringIds);
			var results = await connection.QueryAsync<TBlob>(query);
			var objects = new List<TValue>();
			results.ForEach(ob => objects.Add(ObjectSerializer.DeserializeObject<TValue>(ob)));
			// Callers get null rather than an empty list when no ids match, so they must check for
			// null.
			return objects.Count > 0 ? objects : null;
		}

		public async Task DeleteAsync(long id)
		{
			log.Debug("DeleteAsync {0} called for {1}.", id, typeof(TValue).Name);
			await RemoveWithExceptionHandlingAsync(async () =>
			{
				var connection = await GetConnectionAsync();
                // Runs the synchronous Delete on a worker task and holds the connection lock, so
                // the delete is not interleaved with other work on the shared connection.
                await Task.Factory.StartNew(() =>
                {
                    var conn = connection.GetConnection();
                    using (conn.Lock())
                    {
                        return conn.Delete<TBlob>(id);
                    }
                });
            });
		}

		public async Task DeleteAsync(IEnumerable<long> ids)
		{
			var stringIds = ids.AsCommaSeparatedList();
			log.Debug("DeleteAsync {0} called for {1}.", stringIds, typeof(TValue).Name);
			await RemoveWithExceptionHandlingAsync(async () =>
			{
				var connection = await GetConnectionAsync();
                var query = string.Format("DELETE FROM {0} WHERE Id IN ({1})", typeof(TBlob).Name, stringIds);
                await connection.ExecuteAsync(query);
            });
		}

		List<TValue> IAppRepository<TValue>.GetAll()
		{
			// These explicit interface members forward to the inherited implementations.
			return GetAll();
		}

		Task<List<TValue>> IAppRepository<TValue>.GetAllAsync()
		{
			return GetAllAsync();
		}

		Task IAppRepository<TValue>.DeleteAllAsync()
		{
			return DeleteAllAsync();
		}
	}
}
