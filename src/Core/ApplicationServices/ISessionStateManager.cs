/*
 * Tracks, per SessionState, which data is already held in memory: boards, board lites, cards, task
 * boards, archives, card attachments, comments, connections and statistics, pages of assigned and
 * subscribed cards, and a history of connected boards. Each kind has a Has query and a Set marker,
 * most have a Remove, and every member takes the SessionState to act on as its first argument.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using System.Collections.Generic;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Stores in-memory state for the application session in accordance with our
	/// refresh policy.
	/// </summary>
	public interface ISessionStateManager
	{
		/// <summary>
		/// Archive is tracked by board id only, and has no Remove.
		/// </summary>
		bool HasArchive (SessionState sessionState, long boardId);
		void SetArchive (SessionState sessionState, long boardId);

		/// <summary>
		/// Attachments, comments, connections and statistics are checked and set per Card, but
		/// their Remove takes only the state, so removal is not per card.
		/// </summary>
		bool HasAttachments (SessionState sessionState, Card card);
		void SetAttachments (SessionState sessionState, Card card);
        void RemoveAttachments(SessionState sessionState);

		bool HasComments (SessionState sessionState, Card card);
		void SetComments (SessionState sessionState, Card card);
        void RemoveComments(SessionState sessionState);

		bool HasConnections (SessionState sessionState, Card card);
		void SetConnections (SessionState sessionState, Card card);
        void RemoveConnections(SessionState sessionState);

		bool HasStatistics (SessionState sessionState, Card card);
		void SetStatistics (SessionState sessionState, Card card);
        void RemoveStatistics(SessionState sessionState);

		/// <summary>
		/// hasCards is part of the board query; SetBoard has no such flag.
		/// </summary>
		bool HasBoard (SessionState sessionState, long boardId, bool hasCards);
		void SetBoard (SessionState sessionState, Board board);
		/// <summary>
		/// includeExpired defaults to true, so expired board ids are included unless false is
		/// passed.
		/// </summary>
		List<long> GetBoardIds (SessionState sessionState, bool includeExpired = true);
		void RemoveBoard (SessionState sessionState, long boardId);

		/// <summary>
		/// Board lites form one session-wide marker with no key.
		/// </summary>
		bool HasBoardLites (SessionState sessionState);
		void SetBoardLites (SessionState sessionState);
		void RemoveBoardLites (SessionState sessionState);

        /// <summary>
        /// SetCards takes no board id, unlike SetCard, HasCard and RemoveCards.
        /// </summary>
        void SetCards(SessionState sessionState, List<Card> cards);
		void SetCard (SessionState sessionState, Card card, long boardId);
		bool HasCard (SessionState sessionState, long cardId, long boardId);
		void RemoveCards (SessionState sessionState, long boardId, List<long> cardIds);
		/// <summary>
		/// Takes no board id, so it covers card entries of every board.
		/// </summary>
		void RemoveAllCards (SessionState sessionState);

		/// <summary>
		/// Assigned and subscribed card lists are tracked separately by page number, with no Remove
		/// for either.
		/// </summary>
		bool HasAssignedCardsPage (SessionState sessionState, int page);
		bool HasSubscribedCardsPage (SessionState sessionState, int page);
		void SetAssignedCardsPage (SessionState sessionState, int page);
		void SetSubscribedCardsPage (SessionState sessionState, int page);

        /// <summary>
        /// Task boards are keyed by board id plus task board id; RemoveTaskBoards takes no key.
        /// </summary>
        bool HasTaskBoard(SessionState sessionState, long boardId, long taskBoardId, bool hasCards);
        void SetTaskBoard(SessionState sessionState, long boardId, TaskBoard taskBoard, bool hasCards);
        void RemoveTaskBoard(SessionState sessionState, long boardId, long taskBoardId);
        void RemoveTaskBoards(SessionState sessionState);

        /// <summary>
        /// Determines which cards in the provided list are not being tracked.
        /// </summary>
        List<BoardCardIdentityComposition> GetUntrackedCards (SessionState sessionState, List<BoardCardIdentityComposition> ids);

        /// <summary>
        /// History of BoardLite entries: Has tests it, Get and Pop return an entry, Add supplies
        /// one and Clear resets it.
        /// </summary>
        bool HasConnectedBoardHistory (SessionState sessionState);
        BoardLite GetConnectedBoardHistory (SessionState sessionState);
        BoardLite PopConnectedBoardHistory (SessionState sessionState);
        void AddConnectedBoardHistory (SessionState sessionState, BoardLite boardLite);
        void ClearConnectedBoardHistory (SessionState sessionState);
	}
}
