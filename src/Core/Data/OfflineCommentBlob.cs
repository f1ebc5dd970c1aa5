/*
 * Binds IdentityBlob to OfflineComment under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class OfflineCommentBlob : IdentityBlob<long, OfflineComment>
	{
		public OfflineCommentBlob ()
		{
		}
	}
}
