/*
 * Whether to return to the board or cancel.
 */
namespace JalvaLix.Core.Messages
{
	public enum ReturnToBoardAction
	{
		Return, 
		Cancel
	}
}
