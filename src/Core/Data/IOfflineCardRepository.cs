/*
 * OfflineCard repository that adds an AddAsync beside the inherited SaveAsync.
 */
using JalvaLix.Core.Domain;
using System.Threading.Tasks;

namespace JalvaLix.Core.Data
{
	public interface IOfflineCardRepository : IRepository<OfflineCard>
	{
		Task AddAsync (OfflineCard offlineCard, ActionContext actionContext);
	}
}
