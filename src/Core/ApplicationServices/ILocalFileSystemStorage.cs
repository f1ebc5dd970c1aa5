/*
 * Clearing contract for file storage; unlike ILocalCacheStorage, Clear takes no ActionContext.
 */
namespace JalvaLix.Core.ApplicationServices
{
	public interface ILocalFileSystemStorage
	{
		void Clear ();
	}
}
