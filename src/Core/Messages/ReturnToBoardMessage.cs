/*
 * TinyMessenger message asking the app to return to a board, carrying the requested action and an
 * optional board id. Both values are fixed at construction.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class ReturnToBoardMessage : TinyMessageBase
	{
		public ReturnToBoardMessage(object sender, ReturnToBoardAction returnToBoardAction, long? boardId = null) : base(sender)
		{
			ReturnToBoardAction = returnToBoardAction;
			BoardId = boardId;
		}

		public ReturnToBoardAction ReturnToBoardAction { get; private set; }
		public long? BoardId { get; private set; }
	}
}
