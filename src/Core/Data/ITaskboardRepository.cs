using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public interface ITaskboardRepository : IRepository<TaskBoard>
	{
	}
}
