/*
 * Segment tracking categories; each Description attribute holds the display name, such as Board
 * List for BoardList.
 */
using System.ComponentModel;

namespace JalvaLix.Core.Tracking
{
	public enum SegmentCategory
	{
		[Description("User")]
		User,
		[Description("My Cards")]
		MyCards,
		[Description("Card")]
		Card,
		[Description("Board")]
		Board,
		[Description("Board List")]
		BoardList,
		[Description("Lane")]
		Lane,
		[Description("Menu")]
		Menu
	}
}
