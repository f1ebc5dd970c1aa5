/*
 * Attachment repository that adds lookup and deletion of every attachment for one card id.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	using System.Threading.Tasks;
	using System.Collections.Generic;

	public interface IAttachmentRepository : IRepository<Attachment>
	{
        Task<List<Attachment>> GetByCardIdAsync(long cardId, ActionContext actionContext);
		Task DeleteByCardIdAsync (long cardId, ActionContext actionContext);
	}
}
