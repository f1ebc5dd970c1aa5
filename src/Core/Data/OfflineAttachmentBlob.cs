/*
 * Binds IdentityBlob to OfflineAttachment under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public class OfflineAttachmentBlob : IdentityBlob<long, OfflineAttachment>
    {
        public OfflineAttachmentBlob ()
        {
        }
    }
}
