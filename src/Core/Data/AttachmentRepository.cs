/*
 * Reads and deletes the attachment rows of one card in the SQLite table named after
 * AttachmentBlob, using the connection the base repository returns for the given action context.
 * Rows that are read back are turned into Attachment objects through ObjectSerializer.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using JalvaLix.Core.Domain;
using System;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using SQLite;

namespace JalvaLix.Core.Data
{
    public class AttachmentRepository : Repository<Attachment, AttachmentBlob>, IAttachmentRepository
    {
        public async Task<List<Attachment>> GetByCardIdAsync(long cardId, ActionContext actionContext)
        {
            var connection = await GetConnectionAsync(actionContext);
            // The table name comes from the AttachmentBlob type name, and the card id is passed as
            // a bound parameter.
            var query = String.Format("SELECT * FROM {0} WHERE CardId = ?", typeof(AttachmentBlob).Name);
            var attachments = await connection.QueryAsync<AttachmentBlob>(query, cardId);
            var results = new List<Attachment>();
            attachments.ForEach(cb => results.Add(ObjectSerializer.DeserializeObject<Attachment>(cb)));
            // A card with no rows yields null rather than an empty list, so callers must check for
            // null.
            return results.Count > 0 ? results : null;
        }

        public async Task DeleteByCardIdAsync(long cardId, ActionContext actionContext)
        {
            log.Debug("DeleteByCardIdAsync called for {0}.", cardId);
            var connection = await GetConnectionAsync(actionContext);
            var query = String.Format("DELETE FROM {0} WHERE CardId = ?", typeof(AttachmentBlob).Name);
            await connection.ExecuteAsync(query, cardId);
        }
    }
}
