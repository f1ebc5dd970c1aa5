/*
 * Which screen opened card details: my cards, board or tasks.
 */
namespace JalvaLix.Core.Enums
{
    public enum CardDetailsCaller
    {
        MyCards,
        Board,
        Tasks
    }
}
