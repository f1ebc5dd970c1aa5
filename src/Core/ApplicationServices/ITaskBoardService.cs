using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Task-board access that can clear its local cache.
	/// </summary>
	public interface ITaskBoardService : ILocalCacheStorage
	{
        /// <summary>
        /// Get and GetLite may fetch remotely; GetLocal reads only stored data.
        /// </summary>
        Task<TaskBoard> Get (Board board, long taskBoardId, ActionContext actionContext);
        Task<TaskBoard> GetLite (Board board, long taskBoardId, ActionContext actionContext);
        Task<TaskBoard> GetLocal (Board board, long taskBoardId, ActionContext actionContext);
        /// <summary>
        /// Fetches the task board's lanes (and cards when includeCards) from the server and stores them.
        /// </summary>
        Task GetTaskBoardUpdates (Board board, long taskBoardId, bool includeCards, ActionContext actionContext);
        /// <summary>
        /// Checks by task-board id alone, with no board.
        /// </summary>
        Task<bool> Exists (long taskBoardId, ActionContext actionContext);
        /// <summary>
        /// Needs the parent board along with the task board.
        /// </summary>
        Task Save (TaskBoard taskBoard, Board board, ActionContext actionContext);
        void Purge (ActionContext actionContext);
	}
}
