namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// My Cards list of the cards assigned to the signed-in user.
	/// </summary>
	public interface IAssignedCardService : IMyCardsService
	{
	}
}
