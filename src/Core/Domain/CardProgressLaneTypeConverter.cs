using System;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
	public static class CardProgressLaneTypeConverter
	{
		public static LaneType AsLaneType(this CardProgress cardProgress)
		{
			switch (cardProgress)
			{
				case (CardProgress.Todo):
					return LaneType.Ready;
				case (CardProgress.Doing):
					return LaneType.InProcess;
				case (CardProgress.Done):
					return LaneType.Completed;
				// Any other value, such as an undefined number cast to the enum, throws
				// NotSupportedException with that value in its text.
				default:
					throw new NotSupportedException("Cannot map CardProgress {0} to a LaneType.".FormatSafely(cardProgress));
			}
		}

		public static CardProgress AsCardProgress(this LaneType laneType)
		{
			switch (laneType)
			{
				case (LaneType.Ready):
					return CardProgress.Todo;
				case (LaneType.InProcess):
					return CardProgress.Doing;
				case (LaneType.Completed):
					return CardProgress.Done;
				default:
					throw new NotSupportedException("Cannot map LaneType {0} to a CardProgress.".FormatSafely(laneType));
			}
		}
	}
}
