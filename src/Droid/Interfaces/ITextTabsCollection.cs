namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A pager adapter whose tabs show text.
	/// </summary>
	public interface ITextTabsCollection
	{
		string GetTabText(int position);
	}
}
