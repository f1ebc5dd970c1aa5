/*
 * Plain data holder pairing a card identifier with the task board it belongs to.
 */
namespace JalvaLix.Core.API.DTO
{
	public class CardResponseDto
	{
		public CardResponseDto()
		{
		}

		public string id { get; set; }
		public TaskBoardDto taskboard { get; set; }
	}
}
