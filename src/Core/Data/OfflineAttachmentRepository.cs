/*
 * Stores offline attachments as blob rows, adding them only through AddAsync, since SaveAsync
 * always throws NotSupportedException. AddAsync opens the connection, loads every stored
 * attachment to pick the next id, writes that id into the caller's object, wraps it in an
 * OfflineAttachmentBlob and inserts it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public class OfflineAttachmentRepository : Repository<OfflineAttachment, OfflineAttachmentBlob>, IOfflineAttachmentRepository
    {
        public OfflineAttachmentRepository() { }

        public override Task SaveAsync(OfflineAttachment obj, ActionContext actionContext)
        {
            throw new NotSupportedException(string.Format("SaveAsync is not supported for {0}", typeof(OfflineAttachmentRepository).Name));
        }

        public async Task AddAsync(OfflineAttachment offlineAttachment, ActionContext actionContext)
        {
            var database = await GetConnectionAsync(actionContext);

            var all = await GetAllAsync(actionContext);
            // Ids follow the highest stored id: the new one gets one more than the largest,
            // and an empty table starts at 1.
            int lastId = all.Any() ? (int)all.Max(a => a.Id) + 1 : 1;
            // The caller's object is changed in place, so it carries the new id after the call
            // returns.
            offlineAttachment.Id = lastId;

            var blob = new OfflineAttachmentBlob();
            blob.Initialize(offlineAttachment);

            log.Debug("InsertAsync called for {0}.", typeof(OfflineAttachment).Name);
            await database.InsertAsync(blob);
        }
    }
}
