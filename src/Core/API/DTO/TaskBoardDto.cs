/*
 * Plain data holder for a task board identifier and its version string.
 */
namespace JalvaLix.Core.API.DTO
{
	public class TaskBoardDto
	{
		public TaskBoardDto()
		{
		}

		public string id { get; set; }
		public string version { get; set; }
	}
}
