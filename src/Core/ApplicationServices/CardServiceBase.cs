/*
 * Saves cards through the repository and then copies them into session state, after
 * CardHelper.InitializeLocal has prepared each card with its board and the action context. The
 * three Save overloads cover one card, a list from one board, and a list spread over several
 * boards, where each card's board is found by id. Each overload keeps the same order: initialize,
 * await the repository save, then update session state. If SaveAsync throws, session state is left
 * unchanged. GetTaskCards passes straight through to the repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Base for platform card services; the two virtual Save overloads can be overridden, while the
	/// multi-board overload and GetTaskCards cannot.
	/// </summary>
	public abstract class CardServiceBase
    {
        /// <summary>
        /// Persists cards; each Save awaits it before touching session state.
        /// </summary>
        protected readonly ICardRepository _cardRepository;
	    /// <summary>
	    /// Holds the in-memory copy of cards, updated only after a successful repository save.
	    /// </summary>
	    protected readonly ISessionStateManager _sessionStateManager;

        protected CardServiceBase(ICardRepository cardRepository, ISessionStateManager sessionStateManager)
        {
            _cardRepository = cardRepository;
            _sessionStateManager = sessionStateManager;
        }


		public virtual async Task Save(Card card, Board board, ActionContext actionContext)
        {
            // Runs before the save so the repository receives the initialized card.
            CardHelper.InitializeLocal(card, board, actionContext);

            await _cardRepository.SaveAsync(card, actionContext);

            // Session state is keyed with board.Id here rather than the card's own BoardId.
            _sessionStateManager.SetCard(actionContext.SessionState, card, board.Id);
        }

		/// <summary>
		/// For saving cards from a single board.
		/// </summary>
		public virtual async Task Save(List<Card> cards, Board board, ActionContext actionContext)
        {
	        foreach (var card in cards)
            {
                CardHelper.InitializeLocal(card, board, actionContext);
            }

            await _cardRepository.SaveAsync(cards, actionContext);

			// The whole list goes to session state in one call, which matches the single-board
			// use.
			_sessionStateManager.SetCards(actionContext.SessionState, cards);
        }

		/// <summary>
		/// For saving cards from multiple boards (eg global quicksearch results).
		/// </summary>
		public async Task Save(List<Card> cards, List<Board> boards, ActionContext actionContext)
        {
            foreach(var card in cards)
            {
				// FirstOrDefault takes the first board with a matching id, and yields null when the
				// card's board is absent from the list.
				var board = boards.FirstOrDefault(b => b.Id == card.BoardId);
				// board is null here when the list lacks the card's board, and that null is passed
				// on to InitializeLocal.
				CardHelper.InitializeLocal(card, board, actionContext);
            }

            await _cardRepository.SaveAsync(cards, actionContext);

            //Save cards per board
            foreach (var board in boards.Distinct().ToList())
            {
                // Groups saved cards by board; a card whose board is not in the list is saved but
                // never reaches session state.
                var boardCards = cards.Where(c => c.BoardId == board.Id).ToList();
                // Boards with no cards are skipped, so SetCards is never called with an empty
                // list.
                if(boardCards.Any())
                {
					_sessionStateManager.SetCards(actionContext.SessionState, boardCards);
                }
            }
        }

		/// <summary>
		/// Returns the repository task without awaiting it, so any exception surfaces to the
		/// caller's await.
		/// </summary>
		public Task<List<Card>> GetTaskCards(long boardId, long taskBoardId, ActionContext actionContext)
		{
			return _cardRepository.GetTaskCardsAsync(boardId, taskBoardId, actionContext);
		}
	}
}
