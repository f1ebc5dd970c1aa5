/*
 * Binds IdentityBlob to OfflineCard under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public class OfflineCardBlob : IdentityBlob<long, OfflineCard>
    {
        public OfflineCardBlob()
        {
        }
    }
}
