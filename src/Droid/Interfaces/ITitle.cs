namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A screen whose title follows the selected tab.
	/// </summary>
	public interface ITitle
	{
		void SetTitle(string title);
	}
}
