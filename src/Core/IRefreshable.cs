/*
 * Lets any implementing type be asked to Refresh with no arguments.
 */
namespace JalvaLix.Core
{
	public interface IRefreshable
	{
		void Refresh();
	}

}
