/*
 * Stores one value scoped by an ActionContext, with async save, exists, get and delete and no id.
 */
using JalvaLix.Core.Domain;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface ISingleValueRepository<TValue>
	{
		Task SaveAsync (TValue value, ActionContext actionContext);
		Task<bool> ExistsAsync (ActionContext actionContext);
		Task<TValue> GetAsync (ActionContext actionContext);
		Task DeleteAsync (ActionContext actionContext);
	}
}
