/*
 * Generic store for app-level values keyed by long id with no ActionContext; GetAll is its only
 * synchronous member.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface IAppRepository<TValue>
	{
		Task SaveAsync (TValue value);
		Task<TValue> GetAsync (long id);
		Task<List<TValue>> GetAsync (IEnumerable<long> ids);
		List<TValue> GetAll ();
		Task<List<TValue>> GetAllAsync ();
		Task DeleteAsync (long id);
		Task DeleteAsync (IEnumerable<long> ids);
		Task DeleteAllAsync ();
		Task<bool> ExistsAsync (long id);
	}
}
