/*
 * OfflineComment repository that adds an AddAsync beside the inherited SaveAsync.
 */
using JalvaLix.Core.Domain;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface IOfflineCommentRepository : IRepository<OfflineComment>
	{
		Task AddAsync (OfflineComment offlineComment, ActionContext actionContext);
	}
}
