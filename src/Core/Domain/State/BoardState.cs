/*
 * Holds a board's version and whether it has cards; both are fixed once constructed.
 */
namespace JalvaLix.Core.Domain.State
{
    public class BoardState
    {
        public BoardState(int version, bool hasCards)
        {
            Version = version;
            HasCards = hasCards;
        }

        public int Version { get; private set; }
        public bool HasCards { get; private set; }
    }
}
