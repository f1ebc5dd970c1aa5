/*
 * Loads a card's board statistics and board connections under an ActionContext, and offers Purge
 * alongside the Clear inherited from ILocalCacheStorage.
 */
using JalvaLix.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IConnectionsService : ILocalCacheStorage
    {
        Task<List<BoardStatistic>> GetStatistics(Card card, ActionContext actionContext);
        Task<List<BoardConnection>> GetConnections(Card card, ActionContext actionContext);
        void Purge(ActionContext actionContext);
    }
}
