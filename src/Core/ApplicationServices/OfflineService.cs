/*
 * Decides whether a card's data can be used offline and removes a card's offline comments and
 * attachments. IsAvailable is true only when the card's board exists and, for a card with a parent
 * task board, that task board exists too. DeleteCardData loads all offline comments, then all
 * offline attachments, filters each by card id in memory, and deletes the matches in one call per
 * repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	public class OfflineService : IOfflineService
	{
		readonly IBoardService _boardService;
		readonly ITaskBoardService _taskBoardService;
		readonly IOfflineCommentRepository _offlineCommentRepository;
		readonly IOfflineAttachmentRepository _offlineAttachmentRepository;

		public OfflineService(IBoardService boardService, ITaskBoardService taskBoardService, IOfflineCommentRepository offlineCommentRepository, IOfflineAttachmentRepository offlineAttachmentRepository)
		{
			_taskBoardService = taskBoardService;
			_boardService = boardService;
			_offlineCommentRepository = offlineCommentRepository;
			_offlineAttachmentRepository = offlineAttachmentRepository;
		}

		public async Task<bool> IsAvailable(Card card, ActionContext actionContext)
		{
			var boardExists = await _boardService.Exists(card.BoardId, actionContext);
			if (card.ParentTaskboardId.HasValue)
			{
				// The && short-circuits, so the task board lookup only runs when the board exists.
				return boardExists && await _taskBoardService.Exists(card.ParentTaskboardId.Value, actionContext);
			}
			else
			{
				return boardExists;
			}
		}

		public async Task DeleteCardData(long cardId, ActionContext actionContext)
		{
			var cardComments = await _offlineCommentRepository.GetAllAsync(actionContext);
			var cardCommentKeys = from oc in cardComments where oc.Comment.CardId == cardId select oc.Id;
			// The query is deferred, so Any enumerates the list once and DeleteAsync enumerates it
			// again. Nothing is deleted when no comment matches.
			if (cardCommentKeys.Any())
			{
				await _offlineCommentRepository.DeleteAsync(cardCommentKeys, actionContext);
			}
			var cardAttachments = await _offlineAttachmentRepository.GetAllAsync(actionContext);
			var cardAttachmentKeys = from oa in cardAttachments where oa.Attachment.CardId == cardId select oa.Id;
			if (cardAttachmentKeys.Any())
			{
				await _offlineAttachmentRepository.DeleteAsync(cardAttachmentKeys, actionContext);
			}
		}
	}
}
