using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Card service with a local cache. Cards changed offline are held as OfflineCard until they
	/// are sent or deleted.
	/// </summary>
	public interface ICardService : ILocalCacheStorage
	{
		Task<Card> Get (Board board, long cardId, ActionContext actionContext);
		/// <summary>
		/// Batch lookup that matches each id to a board in the boards list.
		/// </summary>
		Task<List<Card>> Get(List<BoardCardIdentityComposition> ids, List<Board> boards, ActionContext actionContext);
		Task<Card> Get (long cardId, ActionContext actionContext);
		/// <summary>
		/// Finds the card that owns the given task board.
		/// </summary>
		Task<Card> GetParentTaskboardCard (long boardId, long taskBoardId, ActionContext actionContext);

		Task<List<OfflineCard>> GetOfflineCards (ActionContext actionContext);
		Task DeleteOfflineCard (long id, ActionContext actionContext);
		/// <summary>
		/// Sends a card added offline to the server; while still offline it stays queued.
		/// </summary>
		Task<CardSaveResponse> SaveCardAsync (OfflineCard offlineCard, Board board, ActionContext actionContext);
		/// <summary>
		/// Settles a queued card with the server's final answer; it leaves the queue.
		/// </summary>
		Task UpdateOfflineAsync (long id, SaveResponseType responseType, string message, ActionContext actionContext);
		/// <summary>
		/// Sends a queued card move to the server, as a move on the board does.
		/// </summary>
		Task<CardSaveResponse> MoveCardAsync (CardMove move, ActionContext actionContext);

		/// <summary>
		/// A non-null taskBoardId marks the card as a task inside a task board, which needs a
		/// different delete.
		/// </summary>
		Task DeleteCard (Board board, long? taskBoardId, long cardId, ActionContext actionContext);

		Task<List<Card>> GetTaskCards (long boardId, long taskBoardId, ActionContext actionContext);
		Task DeleteTaskCards (long boardId, long taskBoardId, ActionContext actionContext);
		
        Task<CardUpdateResponse> Update (Card card, Board board, ActionContext actionContext);
		Task Save (Card card, Board board, ActionContext actionContext);
	    Task Save(List<Card> cards, List<Board> boards, ActionContext actionContext);

        /// <summary>
        /// The overload that takes taskBoardParentCard adds the card as a task under that parent
        /// card.
        /// </summary>
        Task<CardSaveResponse> Add (Card card, Board board, ActionContext actionContext);
		Task<CardSaveResponse> Add (Card card, Board board, Card taskBoardParentCard, ActionContext actionContext);

		/// <summary>
		/// Keeps the card's cached comment and attachment data in step after a change.
		/// </summary>
		Task CommentAdded (long cardId, ActionContext actionContext);
		Task AttachmentsChanged (long cardId, int count, ActionContext actionContext);
		/// <summary>
		/// Drops the session state of one card, so its data is read from the server again.
		/// </summary>
		Task Clear (long cardId, ActionContext actionContext);

		void Purge(ActionContext actionContext);
	}
}
