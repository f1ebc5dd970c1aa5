/*
 * Answers IsAvailable for a card and deletes the data kept for a card id.
 */
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IOfflineService
    {
        Task<bool> IsAvailable(Card card, ActionContext actionContext);
        Task DeleteCardData(long cardId, ActionContext actionContext);
    }
}
