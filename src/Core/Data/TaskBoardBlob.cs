/*
 * Binds IdentityBlob to TaskBoard under a long identity, adding no members.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class TaskBoardBlob : IdentityBlob<long, TaskBoard>
	{
		public TaskBoardBlob ()
		{
		}
	}
}
