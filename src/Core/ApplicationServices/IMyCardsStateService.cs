/*
 * Stores card identities and a MyCardsState for a paged card list; pages arrive as
 * PaginationResult<Card>, and GetAll returns stored entries as BoardCardIdentityComposition
 * values.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IMyCardsStateService
    {
        Task Add(Card card, ActionContext actionContext);
        /// <summary>
        /// The batch Add takes the MyCardsState to store with the cards.
        /// </summary>
        Task Add(List<Card> cards, MyCardsState state, ActionContext actionContext);
        Task Remove(Card card, ActionContext actionContext);
        Task Remove(List<long> cardIds, ActionContext actionContext);
        Task Clear(ActionContext actionContext);

        Task<bool> AreAllPagesLoaded (ActionContext actionContext);
        /// <summary>
        /// Synchronous and without an ActionContext: it takes a state and a page result and returns
        /// a MyCardsState.
        /// </summary>
        MyCardsState UpdatePageStats(MyCardsState state, PaginationResult<Card> result);
        /// <summary>
        /// Stores the ids of one API page of cards and its paging totals.
        /// </summary>
        Task AddOrUpdateCards(PaginationResult<Card> result, ActionContext actionContext);
        /// <summary>
        /// Returns identities rather than Card objects; ICardRepository.GetByIdAsync takes this
        /// same list type to load the cards.
        /// </summary>
        Task<List<BoardCardIdentityComposition>> GetAll(ActionContext actionContext);
        Task<MyCardsState> GetState(ActionContext actionContext);
    }
}
