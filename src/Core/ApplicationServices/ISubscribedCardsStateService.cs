namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Stored state of the subscribed cards list.
	/// </summary>
	public interface ISubscribedCardsStateService : IMyCardsStateService
	{
	}
}
