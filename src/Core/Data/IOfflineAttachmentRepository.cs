/*
 * OfflineAttachment repository that adds an AddAsync beside the inherited SaveAsync.
 */
using JalvaLix.Core.Domain;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface IOfflineAttachmentRepository : IRepository<OfflineAttachment>
	{
		Task AddAsync (OfflineAttachment offlineAttachment, ActionContext actionContext);
	}
}
