/*
 * Describes a list entry that may be a header with a title, plus its enabled state.
 */
namespace JalvaLix.Core
{
	public interface ISectionedListItem
	{
		bool IsHeader { get; }
		string HeaderTitle { get; }
		bool IsEnabled { get; }
	}
}
