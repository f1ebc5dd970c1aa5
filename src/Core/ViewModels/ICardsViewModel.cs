/*
 * Contracts for paged card lists. LoadCards, LoadMoreCards and RefreshCards drive loading, and
 * AllPagesLoaded tells the grid when to stop asking for more pages. The two empty sub-interfaces
 * mark which list a view model supplies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// A card list shown in a card grid, loaded in pages.
	/// </summary>
	public interface ICardsViewModel
	{
		Task LoadCards(UserContext userContext);
		Task LoadMoreCards(UserContext userContext);
		Task RefreshCards(UserContext userContext);
		Task<bool> AllPagesLoaded(UserContext userContext);
		Task<List<Card>> GetAllCards(UserContext userContext, CardProgress? cardProgress = null);
		Task<bool> IsAvailableOffline(Card card, UserContext userContext);
		void SendStopLoadingMessages();
	}

	public interface IAssignedCardsViewModel : ICardsViewModel
	{
	}

	public interface ISubscribedCardsViewModel : ICardsViewModel
	{
	}

	public interface ITaskCardsViewModel
	{
	}
}
