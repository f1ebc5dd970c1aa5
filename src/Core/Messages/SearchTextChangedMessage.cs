/*
 * Messenger payload with the new search text, which defaults to an empty string rather than null.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class SearchTextChangedMessage : TinyMessageBase
    {
        public SearchTextChangedMessage(object sender, string searchText = "") : base(sender)
        {
            SearchText = searchText;
        }

        public string SearchText { get; private set; }
    }
}
