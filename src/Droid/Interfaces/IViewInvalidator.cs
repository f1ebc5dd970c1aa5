namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A parent view that redraws itself when a descendant asks for it.
	/// </summary>
	public interface IViewInvalidator
	{
		void RequestInvalidate();
	}
}
