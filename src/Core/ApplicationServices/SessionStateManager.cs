/*
 * Records, inside a caller-supplied SessionState, which boards, cards, archives, task boards,
 * board lites and card pages have already been loaded, most of them wrapped in expirable entries
 * whose lifetime comes from the application settings. The Set methods stamp new entries with
 * TimeToLive. The Has methods answer true only while an entry exists and has not expired. The
 * Remove methods delete entries or reset them. The four card flags share three private helpers
 * that look a card up by board id and then by card id. The connected board history is a plain
 * stack with no expiry, and the manager itself keeps no state beyond the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	public class SessionStateManager : ISessionStateManager
	{
        /// <summary>
        /// Read on every TimeToLive access rather than copied into a field.
        /// </summary>
        private readonly IApplicationSettings _settings;

        public SessionStateManager(IApplicationSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Lifetime given to each new entry, in whole hours only: a setting of 6 gives a TimeSpan
        /// of 6 hours, 0 minutes and 0 seconds.
        /// </summary>
        private TimeSpan TimeToLive
        {
            get { return new TimeSpan(_settings.InvalidateSessionStateInHours, 0, 0); }
        }

        //archives
        public bool HasArchive(SessionState sessionState, long boardId)
        {
            // The && short-circuits, so the indexer is reached only when the key is present.
            return sessionState.Archives.ContainsKey(boardId) && !sessionState.Archives[boardId].Expired;
        }

        public void SetArchive(SessionState sessionState, long boardId)
        {
            // Only a missing or expired archive is replaced, so calling this again on a live entry
            // does not extend its lifetime.
            if (!sessionState.Archives.ContainsKey(boardId) || sessionState.Archives[boardId].Expired)
            {
                var expirableArchive = new Expirable(TimeToLive);
                sessionState.Archives[boardId] = expirableArchive;
            }
        }

        //Attachments
        public bool HasAttachments(SessionState sessionState, Card card)
        {
            return HasCardStateValue(sessionState, card, cardState => cardState.HasAttachments);
        }

        public void SetAttachments(SessionState sessionState, Card card)
        {
            // The flag is set only on a card that is already cached and unexpired, and an unknown
            // card is ignored, so SetCard or SetCards must run first.
            SetCardStateValue(sessionState, card, cardState => cardState.HasAttachments = true);
        }

        public void RemoveAttachments(SessionState sessionState)
        {
            // Clears the flag on every cached card of every board, whether expired or not.
            RemoveCardStateValue(sessionState, cardState => cardState.HasAttachments = false);
        }

        //Comments
        public bool HasComments(SessionState sessionState, Card card)
        {
            return HasCardStateValue(sessionState, card, cardState => cardState.HasComments);
        }

        public void SetComments(SessionState sessionState, Card card)
        {
            SetCardStateValue(sessionState, card, cardState => cardState.HasComments = true);
        }

        public void RemoveComments(SessionState sessionState)
        {
            RemoveCardStateValue(sessionState, cardState => cardState.HasComments = false);
        }

        //Connections
        public bool HasConnections(SessionState sessionState, Card card)
        {
            return HasCardStateValue(sessionState, card, cardState => cardState.HasConnections);
        }

        public void SetConnections(SessionState sessionState, Card card)
        {
            SetCardStateValue(sessionState, card, cardState => cardState.HasConnections = true);
        }

        public void RemoveConnections(SessionState sessionState)
        {
            RemoveCardStateValue(sessionState, cardState => cardState.HasConnections = false);
        }

        //Statistics
        public bool HasStatistics(SessionState sessionState, Card card)
        {
            return HasCardStateValue(sessionState, card, cardState => cardState.HasStatistics);
        }

        public void SetStatistics(SessionState sessionState, Card card)
        {
            SetCardStateValue(sessionState, card, cardState => cardState.HasStatistics = true);
        }

        public void RemoveStatistics(SessionState sessionState)
        {
            RemoveCardStateValue(sessionState, cardState => cardState.HasStatistics = false);
        }

        /// <summary>
        /// Returns false when the board or card is absent or the card entry has expired; otherwise
        /// it returns whatever the selector reads from the card's state.
        /// </summary>
        private static bool HasCardStateValue(SessionState sessionState, Card card,
                                              Func<CardState, bool> cardStateProperty)
        {
            bool hasCardState = false;
            long boardId = card.BoardId;
            if (sessionState.Cards.ContainsKey(boardId) && sessionState.Cards[boardId].ContainsKey(card.Id) && !sessionState.Cards[boardId][card.Id].Expired)
            {
                hasCardState = cardStateProperty(sessionState.Cards[boardId][card.Id].Content);
            }
            return hasCardState;
        }

        private static void SetCardStateValue(SessionState sessionState, Card card, 
                                              Action<CardState> cardStateAction)
        {
            Throw.IfAnyNull(() => sessionState, () => sessionState.Cards, () => card);
            long boardId = card.BoardId;
            // Looks the card up by card.BoardId, so a card stored by SetCard under a different
            // board id is not found here.
            if (sessionState.Cards.ContainsKey(boardId) && sessionState.Cards[boardId].ContainsKey(card.Id) && !sessionState.Cards[boardId][card.Id].Expired)
            {
                cardStateAction(sessionState.Cards[boardId][card.Id].Content);
            }
        }

        private static void RemoveCardStateValue(SessionState sessionState, Action<CardState> cardStateAction)
        {
            // Only properties of the stored content change, not the dictionaries themselves, so
            // enumerating the Keys collections here is not disturbed.
            foreach (long boardId in sessionState.Cards.Keys)
            {
                foreach (long cardId in sessionState.Cards[boardId].Keys)
                {
                    // Entries without content are skipped instead of being passed to the action.
                    if (sessionState.Cards[boardId][cardId].Content != null)
                    {
                        cardStateAction(sessionState.Cards[boardId][cardId].Content);
                    }
                }
            }
        }

        //Boards
        public bool HasBoard(SessionState sessionState, long boardId, bool hasCards)
        {
            if (hasCards)
            {
                // With hasCards set, the cached board must also report HasCards, so an entry saved
                // before its cards were loaded does not satisfy a request that needs them.
                return sessionState.Boards.ContainsKey(boardId) && !sessionState.Boards[boardId].Expired && sessionState.Boards[boardId].Content.HasCards;
            }
            else
            {
                return sessionState.Boards.ContainsKey(boardId) && !sessionState.Boards[boardId].Expired;
            }
        }

        public void SetBoard(SessionState sessionState, Board board)
        {
            // Always overwrites, unlike SetArchive, so every call restarts the lifetime and stores
            // the board's current version.
            sessionState.Boards[board.Id] = new Expirable<BoardState>(new BoardState(board.Version, board.CardsLoaded), TimeToLive);
        }

        public List<long> GetBoardIds(SessionState sessionState, bool includeExpired = true)
        {
            // Expired entries stay in the dictionary until they are removed, so they are listed by
            // default and dropped only when includeExpired is false.
            return sessionState.Boards.Where(kvp => includeExpired || !kvp.Value.Expired).Select(kvp => kvp.Key).ToList();
        }

        public void RemoveBoard(SessionState sessionState, long boardId)
        {
            sessionState.Boards.Remove(boardId);
            sessionState.Cards.Remove(boardId);
            sessionState.Archives.Remove(boardId);
            // The page markers are not kept per board, so removing any board resets both the
            // assigned and the subscribed last-page state.
            sessionState.AssignedCardsLastPage = Expirable<int>.Default;
            sessionState.SubscribedCardsLastPage = Expirable<int>.Default;
            sessionState.TaskBoards.Remove(boardId);
        }

        //Board Lites
        public bool HasBoardLites(SessionState sessionState)
        {
            return  !sessionState.BoardLitesExist.Expired;
        }

        public void SetBoardLites(SessionState sessionState)
        {
            // BoardLitesExist is a single session-wide marker with no content, renewed in full on
            // each call.
            sessionState.BoardLitesExist = new Expirable(TimeToLive);
        }

        public void RemoveBoardLites(SessionState sessionState)
        {
            sessionState.BoardLitesExist = Expirable.Default;
        }

        //Cards
        public void SetCards(SessionState sessionState, List<Card> cards)
        {
            // Cards are grouped by board. A board already cached has its dictionary merged, so its
            // other cached cards survive, and a new board gets a fresh dictionary. For example,
            // with cards on boards 1, 1 and 2 and only board 1 cached, two entries go into board
            // 1's dictionary and board 2 gets a new dictionary.
            List<long> boardIds = cards.Select(c => c.BoardId).Distinct().ToList();
            foreach(long id in boardIds)
            {
                if (sessionState.Cards.ContainsKey(id))
                {
                    foreach(Card card in cards.Where(c => c.BoardId == id))
                    {
                        sessionState.Cards[id][card.Id] = new Expirable<CardState>(new CardState(card), TimeToLive);
                    }
                }
                else
                {
                    // ToDictionary throws if the same card id appears twice for a board not yet
                    // cached, while the merge branch above keeps the last such card.
                    sessionState.Cards[id] = cards.Where(c => c.BoardId == id).ToDictionary(k => k.Id, 
                                                v => new Expirable<CardState>(new CardState(v), TimeToLive));
                }
            }
        }

        /// <summary>
        /// The card is filed under the boardId argument, not card.BoardId; the flag helpers look it
        /// up by card.BoardId, so the two must match for them to find it.
        /// </summary>
        public void SetCard(SessionState sessionState, Card card, long boardId)
        {
            if (!sessionState.Cards.ContainsKey(boardId))
            {
                sessionState.Cards[boardId] = new Dictionary<long, Expirable<CardState>>();
            }
            sessionState.Cards[boardId][card.Id] = new Expirable<CardState>(new CardState(card), TimeToLive);
        }

        public bool HasCard(SessionState sessionState, long cardId, long boardId)
        {
            return sessionState.Cards.ContainsKey(boardId) && 
                   sessionState.Cards[boardId].ContainsKey(cardId) && 
                   !sessionState.Cards[boardId][cardId].Expired;
        }

        public void RemoveCards(SessionState sessionState, long boardId, List<long> cardIds)
        {
            // Does nothing for an uncached board, and removing an absent card id is also a no-op.
            if (sessionState.Cards.ContainsKey(boardId))
            {
                foreach (var cardId in cardIds)
                {
                    sessionState.Cards[boardId].Remove(cardId);
                }
            }
        }

        public void RemoveAllCards(SessionState sessionState)
        {
            sessionState.Cards.Clear();
        }

        //Assigned/Subscribed Cards
        public bool HasAssignedCardsPage(SessionState sessionState, int page)
        {
            // A page counts as loaded when it is positive and no higher than the stored last page.
            // For example, with 3 stored, pages 1 to 3 return true and pages 0 and 4 return false.
            return page > 0 && sessionState.AssignedCardsLastPage.Content >= page && !sessionState.AssignedCardsLastPage.Expired;
        }

        public bool HasSubscribedCardsPage(SessionState sessionState, int page)
        {
            return page > 0 && sessionState.SubscribedCardsLastPage.Content >= page && !sessionState.SubscribedCardsLastPage.Expired;
        }

        public void SetAssignedCardsPage(SessionState sessionState, int page)
        {
            // Overwrites whatever page was stored before, even a higher one, and restarts the
            // lifetime.
            sessionState.AssignedCardsLastPage = new Expirable<int>(page, TimeToLive);
        }

        public void SetSubscribedCardsPage(SessionState sessionState, int page)
        {
            sessionState.SubscribedCardsLastPage = new Expirable<int>(page, TimeToLive);
        }

        //Task Boards
        public bool HasTaskBoard(SessionState sessionState, long boardId, long taskBoardId, bool hasCards)
        {
            if (hasCards)
            {
                // Unlike HasBoard, this reads Content.HasCards before checking Expired.
                return sessionState.TaskBoards.ContainsKey(boardId) && sessionState.TaskBoards[boardId].ContainsKey(taskBoardId) && sessionState.TaskBoards[boardId][taskBoardId].Content.HasCards && !sessionState.TaskBoards[boardId][taskBoardId].Expired;
            }
            else
            {
                return sessionState.TaskBoards.ContainsKey(boardId) && sessionState.TaskBoards[boardId].ContainsKey(taskBoardId) && !sessionState.TaskBoards[boardId][taskBoardId].Expired;
            }
        }

        public void SetTaskBoard(SessionState sessionState, long boardId, TaskBoard taskBoard, bool hasCards)
        {
            // Adds the entry to the board's existing task board dictionary, or creates that
            // dictionary holding just this entry.
            if(sessionState.TaskBoards.ContainsKey(boardId))
            {
                sessionState.TaskBoards[boardId][taskBoard.Id] = new Expirable<TaskBoardState>(new TaskBoardState(taskBoard.BoardVersion, hasCards), TimeToLive);
            }
            else
            {
                sessionState.TaskBoards[boardId] = new Dictionary<long, Expirable<TaskBoardState>>()
                    {
                        {taskBoard.Id, new Expirable<TaskBoardState>(new TaskBoardState(taskBoard.BoardVersion, hasCards), TimeToLive)}
                    };
            }
        }

        public void RemoveTaskBoard(SessionState sessionState, long boardId, long taskBoardId)
        {
            // Does nothing when the board or the task board is not cached.
            if(sessionState.TaskBoards.ContainsKey(boardId) && sessionState.TaskBoards[boardId].ContainsKey(taskBoardId))
            {
                sessionState.TaskBoards[boardId].Remove(taskBoardId);
            }
        }

        public void RemoveTaskBoards(SessionState sessionState)
        {
            sessionState.TaskBoards.Clear();
        }

        //Offline Cards
        public List<BoardCardIdentityComposition> GetUntrackedCards(SessionState sessionState, List<BoardCardIdentityComposition> ids)
        {
            // Limits the session cards to the requested boards, keeps the unexpired ones, and
            // returns the requested ids minus those cards. Ids are taken from each card's content,
            // not from the dictionary keys. Given value equality on BoardCardIdentityComposition,
            // a request for (1,10), (1,11) and (2,5), with only card 10 of board 1 cached and
            // live, returns (1,11) and (2,5). Except also drops duplicate ids from the result.
            List<long> boardIds = ids.Select(i => i.BoardId).Distinct().ToList();
            var boardIdsSessionPairs = sessionState.Cards.Join(boardIds, kvp => kvp.Key, bId => bId, (kvp, b) => kvp).ToList();
            var allSessionCardPairs = boardIdsSessionPairs.SelectMany(kvp => kvp.Value).Where(kvp => !kvp.Value.Expired).ToList();
            return ids.Select(i => new BoardCardIdentityComposition { BoardId = i.BoardId, CardId = i.CardId }).Except(
                allSessionCardPairs.Select(kvp => new BoardCardIdentityComposition { BoardId = kvp.Value.Content.BoardId, CardId = kvp.Value.Content.Id })).ToList();
        }

        //Board History
        public BoardLite GetConnectedBoardHistory(SessionState sessionState)
        {
            // Throws on an empty history with its own message; otherwise it returns the most
            // recently pushed board without removing it.
            if (!sessionState.ConnectedBoardHistory.Any())
            {
                throw new InvalidOperationException("Board History is empty");
            }

            return sessionState.ConnectedBoardHistory.Peek();
        }

        public bool HasConnectedBoardHistory(SessionState sessionState)
        {
            return sessionState.ConnectedBoardHistory.Any();
        }

        public BoardLite PopConnectedBoardHistory(SessionState sessionState)
        {
            if (!sessionState.ConnectedBoardHistory.Any())
            {
                throw new InvalidOperationException("Board History is empty");
            }

            // Removes and returns the most recently pushed board, which is the one
            // GetConnectedBoardHistory last reported.
            return sessionState.ConnectedBoardHistory.Pop();
        }

        public void AddConnectedBoardHistory(SessionState sessionState, BoardLite boardLite)
        {
            // The board pushed last is the first one returned by the Get and Pop methods.
            sessionState.ConnectedBoardHistory.Push(boardLite);
        }

        public void ClearConnectedBoardHistory(SessionState sessionState)
        {
            sessionState.ConnectedBoardHistory.Clear();
        }
    }
}
