/*
 * Binds IdentityBlob to User under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class UserBlob : IdentityBlob<long, User>
	{
		public UserBlob ()
		{
		}
	}
}
