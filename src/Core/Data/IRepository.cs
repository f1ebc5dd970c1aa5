/*
 * Base contract for repositories scoped by an ActionContext: async save, get, delete and exists by
 * long id, for one item or a batch, plus getting and deleting all. T must have a public
 * parameterless constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public interface IRepository<T> where T : new()
    {
        Task SaveAsync(T value, ActionContext actionContext);
        Task SaveAsync(List<T> values, ActionContext actionContext);
        Task<T> GetAsync(long id, ActionContext actionContext);
        Task<List<T>> GetAsync(IEnumerable<long> ids, ActionContext actionContext);
        Task<List<T>> GetAllAsync(ActionContext actionContext);
        Task DeleteAsync(long id, ActionContext actionContext);
        Task DeleteAsync(IEnumerable<long> ids, ActionContext actionContext);
        Task DeleteAllAsync(ActionContext actionContext);
        Task<bool> ExistsAsync(long id, ActionContext actionContext);

        /// <summary>
        /// Purge is the only synchronous member.
        /// </summary>
        void Purge(ActionContext actionContext);
    }
}
