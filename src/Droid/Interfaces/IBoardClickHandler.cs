namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A board view that attaches and detaches its own click handler.
	/// </summary>
	public interface IBoardClickHandler
	{
		void AddClick();
		void RemoveClick();
	}
}
