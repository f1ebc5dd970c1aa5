/*
 * Represents a list header row that carries a title and is always a header and never enabled.
 */
namespace JalvaLix.Core
{
    public class GroupHeaderItem : ISectionedListItem
    {
        public GroupHeaderItem(string headerTitle)
        {
            HeaderTitle = headerTitle;
        }
        public string HeaderTitle { get; }
        public bool IsHeader => true;
        public bool IsEnabled => false;
    }
}
