/*
 * Maintains a card list that is loaded page by page, with a check on whether every page is loaded
 * and calls to add, remove or clear cards.
 */
using JalvaLix.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IMyCardsService
    {
        Task LoadCards(int page, ActionContext actionContext);
        Task<List<Card>> GetAllCards(ActionContext actionContext);
        Task<bool> AreAllPagesLoaded(ActionContext actionContext);
        Task Add(Card card, ActionContext actionContext);
        Task TryAddOrRemove(Card card, ActionContext actionContext);
        Task TryRemove(Card card, ActionContext actionContext);
        /// <summary>
        /// Removal also accepts a batch of card ids instead of one card.
        /// </summary>
        Task TryRemove(List<long> cardIds, ActionContext actionContext);
        Task Clear(ActionContext actionContext);
    }
}
