/*
 * Fetch needs an ActionContext; Get, Save and Delete work without one.
 */
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IUserService 
	{
		Task<User> Fetch (ActionContext actionContext);
		Task<User> Get (long id);
		Task Save (User user);
		Task Delete (long id);
	}
}
