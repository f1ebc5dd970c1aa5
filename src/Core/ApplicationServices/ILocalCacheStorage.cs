/*
 * Clearing contract for caches scoped by an ActionContext; IConnectionsService and
 * ITaskBoardService inherit it.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	public interface ILocalCacheStorage
	{
		void Clear (ActionContext actionContext);
	}
}
