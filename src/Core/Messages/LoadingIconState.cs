/*
 * Start or stop signal for a loading icon.
 */
namespace JalvaLix.Core.Messages
{
	public enum LoadingIconState
	{
		Start, 
		Stop
	}
}
