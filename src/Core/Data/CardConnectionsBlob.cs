/*
 * Binds IdentityBlob to CardConnections under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class CardConnectionsBlob : IdentityBlob<long, CardConnections>
	{
		public CardConnectionsBlob ()
		{
		}
	}
}
