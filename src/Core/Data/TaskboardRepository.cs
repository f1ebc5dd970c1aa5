/*
 * Repository for task boards, with nothing beyond its base class.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class TaskboardRepository : Repository<TaskBoard, TaskBoardBlob>, ITaskboardRepository
	{
		public TaskboardRepository()
		{
			
		}
	}
}
