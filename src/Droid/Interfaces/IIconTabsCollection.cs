namespace JalvaLix.Droid.Interfaces
{
	/// <summary>
	/// A pager adapter whose tabs show an icon and a badge count.
	/// </summary>
	public interface IIconTabsCollection
	{
		int GetTabIconResource(int position);
		int GetBadgeCount(int position);
	}
}
