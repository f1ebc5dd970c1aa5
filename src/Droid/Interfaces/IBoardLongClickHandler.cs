namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A board view that attaches and detaches its own long click handler.
	/// </summary>
	public interface IBoardLongClickHandler
	{
		void AddLongClick();
		void RemoveLongClick();
	}
}
