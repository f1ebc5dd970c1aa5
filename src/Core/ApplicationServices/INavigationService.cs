/*
 * Looks up which NavigationItem page a given user prefers.
 */
namespace JalvaLix.Core.ApplicationServices
{
	public interface INavigationService
	{
		NavigationItem GetPreferredPage (long userId);
	}
}
