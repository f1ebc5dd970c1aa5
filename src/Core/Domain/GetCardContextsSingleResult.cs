/*
 * One card context with its task board id and completion figures, which are plain ints here.
 */
namespace JalvaLix.Core.Domain
{
	public class GetCardContextsSingleResult
	{
		public GetCardContextsSingleResult()
		{
		}

		public long Id { get; set; }

		public long TaskBoardId { get; set; }

		public string Name { get; set; }

		public int TaskBoardCompletionPercent { get; set; }

		public int TaskBoardTotalCards { get; set; }
	}
}
