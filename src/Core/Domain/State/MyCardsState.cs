/*
 * Tracks paging progress for a list of board and card identity pairs: the last page loaded and the
 * totals reported by the most recent page result. AddPageResult updates only the counters and
 * leaves BoardCardIdentities untouched, so that list is filled separately. ToString renders each
 * counter on its own line, followed by the identity pairs.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.Domain.State
{
    public class MyCardsState
    {
        /// <summary>
        /// Starts before any page is loaded, with LastPage 0, TotalPages 1 and no results.
        /// </summary>
        public MyCardsState()
        {
            BoardCardIdentities = new List<BoardCardIdentityComposition>();
            LastPage = 0;
            TotalPages = 1;
            TotalResults = 0;
        }

        public List<BoardCardIdentityComposition> BoardCardIdentities { get; set; }
        public int TotalResults { get; set; }
        public int TotalPages { get; set; }
        public int LastPage { get; set; }

        /// <summary>
        /// Marks page as the last one loaded and takes the totals from its result.
        /// </summary>
        public void AddPageResult(int page, PaginationResult<Card> result)
        {
            LastPage = page;
            TotalPages = result.TotalPages;
            TotalResults = result.TotalResults;
        }

        public override string ToString()
        {
            return $"LastPage:{LastPage}\nTotalPages:{TotalPages}\nTotalResults:{TotalResults}\nCardIdentities:[{BoardCardIdentitiesAsCommaSeparatedList}]\n";
        }

        internal string BoardCardIdentitiesAsCommaSeparatedList
        {
            get
            {
                // A null or empty list gives an empty string, so ToString then shows
                // CardIdentities:[].
                if (BoardCardIdentities == null || BoardCardIdentities.Count == 0)
                {
                    return string.Empty;
                }
                var strings = new List<string>();
                foreach (var composition in BoardCardIdentities)
                {
                    strings.Add($"[BoardId:{composition.BoardId}, CardId:{composition.CardId}]");
                }
                return string.Join(",", strings);
            }
        }
    }
}
