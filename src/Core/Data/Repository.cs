/*
 * Stores and loads domain values in SQLite by wrapping each one in a blob row type, with the row
 * table named after that blob type. Saves convert values to blobs through Initialize, and reads
 * turn blobs back through ObjectSerializer. Each method first gets a connection for the given
 * ActionContext. The bulk save and the single delete drop to the underlying synchronous
 * connection, hold its lock and run on a task. Purge deletes rows whose LastUpdatedUtc is older
 * than the configured cache age.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
    /// <summary>
    /// Persists TValue through its blob form TBlob, keyed by the long Id, and exposes the members
    /// of IRepository on top of RepositoryBase.
    /// </summary>
    public class Repository<TValue, TBlob> : RepositoryBase<TValue, TBlob>, IRepository<TValue> where TValue : IId<long>, new() where TBlob : IdentityBlob<long, TValue>, new()
    {
        /// <summary>
        /// Fetches whole rows to test existence, and returns true when one or more rows match the
        /// id.
        /// </summary>
        public async Task<bool> ExistsAsync(long id, ActionContext actionContext)
        {
            SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
            string query = $"SELECT * from {typeof(TBlob).Name} where id = {id}";
            List<TBlob> results = await conn.QueryAsync<TBlob>(query).ConfigureAwait(false);
            return (results != null && results.Count > 0);
        }

        /// <summary>
        /// InsertOrReplace means saving a value whose Id already has a row overwrites that row
        /// rather than failing.
        /// </summary>
        public virtual async Task SaveAsync(TValue obj, ActionContext actionContext)
        {
            TBlob blobValue = new TBlob();
            blobValue.Initialize(obj);
            SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
            log.Debug("SaveAsync {0} called for {1}.", typeof(TValue).Name, obj.Id);
            await conn.InsertOrReplaceAsync(blobValue).ConfigureAwait(false);         
        }

        /// <summary>
        /// Every value becomes a blob before any database work, so a failing Initialize stops the
        /// save before anything is written.
        /// </summary>
        public virtual async Task SaveAsync(List<TValue> objs, ActionContext actionContext)
        {
            List<TBlob> blobs = new List<TBlob>();
            objs.ForEach(o => { TBlob b = new TBlob(); b.Initialize(o); blobs.Add(b); });
            SQLiteAsyncConnection connection = await GetConnectionAsync(actionContext).ConfigureAwait(false);
            log.Debug("SaveAsync {0} called for {1} objects.", typeof(TValue).Name, objs.Count);
            await Task.Factory.StartNew(() =>
            {
                var conn = connection.GetConnection();
                // Holding the connection lock keeps other users of the shared connection from
                // interleaving with this batch.
                using (conn.Lock())
                {
                    // All rows go in one transaction, so a failure part way rolls back the whole
                    // batch. An empty list still runs an empty transaction.
                    conn.RunInTransaction(() =>
                    {
                        foreach(var b in blobs)
                        {
                            conn.InsertOrReplace(b);
                        }
                    });
                }
            }).ConfigureAwait(false);
        }

        public async Task<TValue> GetAsync(long id, ActionContext actionContext)
        {
            log.Debug("GetAsync {0} called for id {1}.", typeof(TValue).Name, id);
            SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
            TBlob blobValue;
            // A missing id surfaces as InvalidOperationException, which is turned into a
            // default(TValue) result instead of an error.
            try
            {
                blobValue = await conn.GetAsync<TBlob>(id).ConfigureAwait(false);
            }
            catch (InvalidOperationException)
            {
                log.Debug("No {0} found for {1}.", typeof(TValue).Name, id);
                return default(TValue);
            }
            log.Debug("GetAsync {0} complete for {1}.", id, typeof(TValue).Name);
            return ObjectSerializer.DeserializeObject<TValue>(blobValue);
        }

        /// <summary>
        /// Returns null rather than an empty list when no ids match, so callers must check for
        /// null.
        /// </summary>
        public async Task<List<TValue>> GetAsync(IEnumerable<long> ids, ActionContext actionContext)
        {
            string stringIds = ids.AsCommaSeparatedList();
            log.Debug("GetAsync {0} called for {1}.", stringIds, typeof(TValue).Name);
            SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
            string query = $"SELECT * FROM {typeof(TBlob).Name} WHERE Id IN ({stringIds})";
            List<TBlob> results = await conn.QueryAsync<TBlob>(query).ConfigureAwait(false);
            List<TValue> objects = new List<TValue>();
            results.ForEach(ob => objects.Add(ObjectSerializer.DeserializeObject<TValue>(ob)));
            // Ids with no row are left out, so the result can be shorter than the input and
            // follows the query's row order.
            return objects.Count > 0 ? objects : null;
        }

        public async Task DeleteAsync(long id, ActionContext actionContext)
        {
            log.Debug("DeleteAsync {0} called for {1}.", id, typeof(TValue).Name);
            // The delete runs inside RemoveWithExceptionHandlingAsync, which receives the whole
            // connection-and-delete step as a delegate.
            await RemoveWithExceptionHandlingAsync(async () =>
            {
                SQLiteAsyncConnection conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
                await Task.Factory.StartNew<int>(() =>
                {
                    var connection = conn.GetConnection();
                    using (connection.Lock())
                    {
                        // Deletes by primary key under the connection lock. The returned row count
                        // is not used.
                        return connection.Delete<TBlob>(id);
                    }
                }).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public async Task DeleteAsync(IEnumerable<long> ids, ActionContext actionContext)
        {
            string stringIds = ids.AsCommaSeparatedList();
            log.Debug("DeleteAsync {0} called for {1}.", stringIds, typeof(TValue).Name);
            // Deletes all listed ids in one statement instead of one call per id.
            await this.RemoveWithExceptionHandlingAsync(async () =>
            {
                var conn = await GetConnectionAsync(actionContext).ConfigureAwait(false);
                string query = $"DELETE FROM {typeof(TBlob).Name} WHERE Id IN ({stringIds})";            
                await conn.ExecuteAsync(query).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs synchronously and resolves the settings from the TinyIoC container on every call.
        /// </summary>
        public void Purge(ActionContext actionContext)
        {
            IApplicationSettings settings = TinyIoC.TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            // With InvalidateCacheInDays set to 30, refDate is 30 days before the current UTC
            // time, and rows updated at or before it are deleted.
            DateTime refDate = DateTime.UtcNow.AddDays(-settings.InvalidateCacheInDays);
            string refDateString = refDate.ToString(Strings.SqlDateFormat, CultureInfo.InvariantCulture);

            // Can't really do this async at the moment, because that would still need an Ienumerable or array and every object would have to be overwritten
            // once what I really want is to say update the whole table delete where x
            // Executing an update like this saves a lot of time
            using (var conn = GetConnection(actionContext))
            {
                var query = $"DELETE FROM {typeof(TBlob).Name} WHERE LastUpdatedUtc <= '{refDateString}'";
                conn.Execute(query);
            }
        }

        /// <summary>
        /// Explicit interface members forward to the class's own GetAllAsync and DeleteAllAsync, so
        /// callers that hold an IRepository reach the same code.
        /// </summary>
        Task<List<TValue>> IRepository<TValue>.GetAllAsync(ActionContext actionContext)
        {
            return this.GetAllAsync(actionContext);
        }

        Task IRepository<TValue>.DeleteAllAsync(ActionContext actionContext)
        {
            return this.DeleteAllAsync(actionContext);
        }
    }
}
