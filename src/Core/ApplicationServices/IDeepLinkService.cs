/*
 * Turns URL strings into DeepLink values, with a Try variant and a processing call.
 */
namespace JalvaLix.Core.ApplicationServices
{
	public interface IDeepLinkService 
	{
		DeepLink GetDeepLink (string url);
		bool TryGetDeepLink (string url, out DeepLink deepLink);
		bool ProcessDeepLink (string url);
	}
}
