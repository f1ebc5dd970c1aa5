using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;

namespace JalvaLix.Core.ViewModels
{
	public partial class TaskCardsViewModel
	{
		/// <summary>
		/// Loads the parent card's board and task board and whether task cards may be added, then
		/// publishes CardsLoadedMessage; a failure publishes TaskCardsLoadErrorMessage.
		/// </summary>
		public async Task LoadCards(UserContext userContext)
		{
			var actionContext = userContext.ToActionContext();
			IsLoadingCards = true;
			try
			{
				_board = await _boardService.Get(TaskBoardParentCard.BoardId, actionContext);
				BoardLite = await _boardsLiteService.Get(TaskBoardParentCard.BoardId, actionContext);
				CanAddTaskCard = _securityService.HasPermission(userContext.User, BoardAction.AddCard, _board);
				await RefreshTaskBoard(userContext);
				_messageService.PublishAsync(new CardsLoadedMessage(this));
			}
			catch (Exception ex)
			{
				log.Error(ex);
				_messageService.PublishAsync(new TaskCardsLoadErrorMessage(this));
			}
			finally
			{
				IsLoadingCards = false;
			}
		}

		/// <summary>
		/// The cards of the lane for cardProgress, or of every lane, each lane in card order.
		/// </summary>
		public Task<List<Card>> GetAllCards(UserContext userContext, CardProgress? cardProgress = null)
		{
			var lanes = GetLanes().Where(l => !cardProgress.HasValue || l.Type == cardProgress.Value.AsLaneType());
			return Task.FromResult(lanes.SelectMany(l => (l.Cards ?? new List<Card>()).OrderBy(c => c.Index)).ToList());
		}
	}
}
