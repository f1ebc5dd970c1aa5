/*
 * Stores one value of TValue in SQLite by wrapping it in a TBlob row. Reads load all rows of that
 * table through the base class and take the first. Deletion clears the whole table under the
 * connection lock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using SQLite;

namespace JalvaLix.Core.Data
{
    public class SingleValueRepository<TValue, TBlob> : RepositoryBase<TValue, TBlob>, ISingleValueRepository<TValue>
		where TValue:new()
		where TBlob:ValueBlob<TValue>, new()
    {
        public async Task SaveAsync(TValue obj, ActionContext actionContext)
        {
            log.Debug("SaveAsync {0} called.", typeof (TValue).Name);
            var blob = new TBlob();
            // Initialize copies the value into the blob so the row, not TValue, is what gets
            // written.
            blob.Initialize(obj);
            var connection = await GetConnectionAsync(actionContext);
            // InsertOrReplace overwrites a row with the same primary key instead of failing on a
            // duplicate.
            await connection.InsertOrReplaceAsync(blob);
        }

        public async Task<bool> ExistsAsync(ActionContext actionContext)
        {
            var list = await GetAllAsync(actionContext);
            return list.Count > 0;
        }

        public async Task<TValue> GetAsync(ActionContext actionContext)
        {
            log.Debug("GetAsync called for {0}.", typeof (TValue).Name);
            var list = await GetAllAsync(actionContext);
            // With no rows this returns default(TValue), which is null for reference types.
            return list.FirstOrDefault();
        }

        public async Task DeleteAsync(ActionContext actionContext)
        {
            log.Debug("DeleteAsync called for {0}.", typeof (TValue).Name);
            await RemoveWithExceptionHandlingAsync(async () =>
            {
                var connection = await GetConnectionAsync(actionContext);
                // DeleteAll is a synchronous call, so it runs inside a started task while holding
                // the connection's lock.
                await Task.Factory.StartNew(() =>
                {
                    SQLiteConnectionWithLock cl = connection.GetConnection();
                    using( cl.Lock ())
                    {
                        // Removes every TBlob row, not only the first one that GetAsync would
                        // return.
                        return cl.DeleteAll<TBlob>();
                    }
                });
            });
        }
    }
}
