/*
 * Repository for users, with nothing beyond its AppRepository base.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class UserRepository : AppRepository<User, UserBlob>, IUserRepository
	{
		public UserRepository()
		{
			
		}
	}
}
