using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface IUserRepository : IAppRepository<User>
	{
	}
}
