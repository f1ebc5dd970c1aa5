namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A host activity that tells its card grids when to drop the cards they show before reloading.
	/// </summary>
	public interface IClearCardsOnGrid
	{
		bool ShouldClearCards { get; }
		void InitializeTypesToRefresh();
	}
}
