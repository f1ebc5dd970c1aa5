using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Keeps a My Cards list as one stored MyCardsState: the board and card ids in list order and
	/// the paging totals. The cards themselves are cached by the card service.
	/// </summary>
	public abstract class MyCardsStateService : IMyCardsStateService
	{
		private readonly ISingleValueRepository<MyCardsState> _repository;

		protected MyCardsStateService(ISingleValueRepository<MyCardsState> repository)
		{
			_repository = repository;
		}

		public async Task Add(Card card, ActionContext actionContext)
		{
			await Add(new List<Card> { card }, await GetState(actionContext), actionContext);
		}

		public async Task Add(List<Card> cards, MyCardsState state, ActionContext actionContext)
		{
			foreach (var card in cards.Where(c => state.BoardCardIdentities.All(i => i.CardId != c.Id)))
			{
				state.BoardCardIdentities.Add(new BoardCardIdentityComposition { BoardId = card.BoardId, CardId = card.Id });
			}
			await _repository.SaveAsync(state, actionContext);
		}

		public async Task AddOrUpdateCards(PaginationResult<Card> result, ActionContext actionContext)
		{
			var state = UpdatePageStats(await GetState(actionContext), result);
			await Add(result.Items.ToList(), state, actionContext);
		}

		public async Task Remove(Card card, ActionContext actionContext)
		{
			await Remove(new List<long> { card.Id }, actionContext);
		}

		public async Task Remove(List<long> cardIds, ActionContext actionContext)
		{
			var state = await GetState(actionContext);
			if (state.BoardCardIdentities.RemoveAll(i => cardIds.Contains(i.CardId)) > 0)
			{
				await _repository.SaveAsync(state, actionContext);
			}
		}

		public async Task Clear(ActionContext actionContext)
		{
			await _repository.DeleteAsync(actionContext);
		}

		public async Task<bool> AreAllPagesLoaded(ActionContext actionContext)
		{
			var state = await GetState(actionContext);
			return state.LastPage >= state.TotalPages;
		}

		public MyCardsState UpdatePageStats(MyCardsState state, PaginationResult<Card> result)
		{
			state.LastPage = result.CurrentPage;
			state.TotalPages = result.TotalPages;
			state.TotalResults = result.TotalResults;
			return state;
		}

		public async Task<List<BoardCardIdentityComposition>> GetAll(ActionContext actionContext)
		{
			return (await GetState(actionContext)).BoardCardIdentities;
		}

		public async Task<MyCardsState> GetState(ActionContext actionContext)
		{
			return await _repository.GetAsync(actionContext) ?? new MyCardsState();
		}
	}

	public class AssignedCardsStateService : MyCardsStateService, IAssignedCardsStateService
	{
		public AssignedCardsStateService(IAssignedCardsStateRepository repository) : base(repository)
		{
		}
	}

	public class SubscribedCardsStateService : MyCardsStateService, ISubscribedCardsStateService
	{
		public SubscribedCardsStateService(ISubscribedCardsStateRepository repository) : base(repository)
		{
		}
	}
}
