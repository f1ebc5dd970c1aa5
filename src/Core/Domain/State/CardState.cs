/*
 * Captures a card's id, board id and board version at construction; the four Has flags start false
 * and stay writable by any caller.
 */
namespace JalvaLix.Core.Domain.State
{
    public class CardState
    {
        /// <summary>
        /// Reads card directly, so passing null throws.
        /// </summary>
        public CardState(Card card)
        {
            Id = card.Id;
            BoardId = card.BoardId;
            BoardVersion = card.BoardVersion;
        }

        public long Id { get; private set; }
        public long BoardId { get; private set; }
        public int BoardVersion { get; private set; }
        public bool HasAttachments { get; set; }
        public bool HasComments { get; set; }
        public bool HasConnections { get; set; }
        public bool HasStatistics { get; set; }
    }
}
