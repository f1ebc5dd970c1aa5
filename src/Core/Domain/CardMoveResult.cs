/*
 * Plain result of a card move, carrying board versions, the destination lane, card type, position
 * index and parent card id.
 */
namespace JalvaLix.Core.Domain
{
    public class CardMoveResult
    {
        public CardMoveResult() { }

        public long BoardVersion { get; set; }
        public string DestinationLane { get; set; }
        public long CardTypeId { get; set; }
        public long MainBoardVersion { get; set; }
        public long PositionIndex { get; set; }
        public long ParentCardId { get; set; }
    }
}
