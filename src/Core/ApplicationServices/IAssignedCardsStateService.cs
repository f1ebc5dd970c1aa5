namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Stored state of the assigned cards list.
	/// </summary>
	public interface IAssignedCardsStateService : IMyCardsStateService
	{
	}
}
