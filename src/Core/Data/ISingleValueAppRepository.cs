/*
 * Stores one value with no id or ActionContext; Save and Get also have synchronous forms.
 */
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface ISingleValueAppRepository<TValue>
	{
		void Save (TValue value);
		Task SaveAsync (TValue value);
		Task<bool> ExistsAsync ();
		TValue Get ();
		Task<TValue> GetAsync ();
		Task DeleteAsync ();
	}
}
