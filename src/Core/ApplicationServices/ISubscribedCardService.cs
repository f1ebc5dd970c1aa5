namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// My Cards list of the cards the signed-in user is subscribed to.
	/// </summary>
	public interface ISubscribedCardService : IMyCardsService
	{
	}
}
