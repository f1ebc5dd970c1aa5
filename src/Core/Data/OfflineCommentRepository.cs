/*
 * Stores offline comments as blob rows, adding them only through AddAsync, since SaveAsync always
 * throws NotSupportedException. AddAsync opens the connection, loads every stored comment to pick
 * the next id, writes it into the caller's object, wraps that object in an OfflineCommentBlob and
 * inserts it.
 */
using System;
using System.Linq;
using JalvaLix.Core.Domain;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
    public class OfflineCommentRepository : Repository<OfflineComment, OfflineCommentBlob>, IOfflineCommentRepository
    {
        public OfflineCommentRepository() { }

        public override Task SaveAsync(OfflineComment obj, ActionContext actionContext)
        {
            throw new NotSupportedException(string.Format("SaveAsync is not supported for {0}", typeof(OfflineCommentRepository).Name));
        }

        public async Task AddAsync(OfflineComment offlineComment, ActionContext actionContext)
        {
            var database = await GetConnectionAsync(actionContext);

            var all = await GetAllAsync(actionContext);
            // Ids follow the highest stored id: when the largest stored id is 3 the new one gets 4, and
            // an empty table starts at 1.
            int lastId = all.Any() ? (int)all.Max(c => c.Id) + 1 : 1;
            // The caller's object is changed in place, so it carries the new id after the call
            // returns.
            offlineComment.Id = lastId;

            var blob = new OfflineCommentBlob();
            blob.Initialize(offlineComment);

            log.Debug("InsertAsync called for {0}.", typeof(OfflineComment).Name);
            await database.InsertAsync(blob);
        }
    }
}
