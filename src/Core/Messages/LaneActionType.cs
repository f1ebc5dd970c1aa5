/*
 * Lane action kind: adding or dropping a card, the lane, or its header.
 */
namespace JalvaLix.Core.Messages
{
	public enum LaneActionType
	{
		AddOrDropCard,
		Lane, 
		LaneHeader
	}
}
