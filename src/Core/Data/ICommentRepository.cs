/*
 * Comment repository that adds lookup and deletion of every comment for one card id.
 */
using JalvaLix.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface ICommentRepository : IRepository<Comment>
	{
        Task<List<Comment>> GetByCardIdAsync(long cardId, ActionContext actionContext);
		Task DeleteByCardIdAsync (long cardId, ActionContext actionContext);
	}
}
