/*
 * Holds cached session state, with each entry wrapped in an Expirable so callers can tell when it
 * has gone stale. Boards and Archives are keyed by a single id, while Cards and TaskBoards nest a
 * second dictionary under an outer id. ConnectedBoardHistory is a stack, so the most recently
 * pushed board comes off first.
 */
using System.Collections.Generic;
namespace JalvaLix.Core.Domain.State
{
    public class SessionState
    {
        public SessionState()
        {
            Boards = new Dictionary<long, Expirable<BoardState>>();
            Cards = new Dictionary<long, Dictionary<long, Expirable<CardState>>>();
            TaskBoards = new Dictionary<long, Dictionary<long, Expirable<TaskBoardState>>>();
            // These start from the shared Default instances, which are expired from the start and
            // hold content 0.
            AssignedCardsLastPage = Expirable<int>.Default;
            SubscribedCardsLastPage = Expirable<int>.Default;
            BoardLitesExist = Expirable.Default;
            Archives = new Dictionary<long, Expirable>();
            ConnectedBoardHistory = new Stack<BoardLite>();
        }

        public Dictionary<long, Expirable<BoardState>> Boards { get; set; }
        public Dictionary<long, Dictionary<long, Expirable<CardState>>> Cards { get; set; }
        public Dictionary<long, Dictionary<long, Expirable<TaskBoardState>>> TaskBoards { get; set; }
        public Expirable<int> AssignedCardsLastPage { get; set; }
        public Expirable<int> SubscribedCardsLastPage { get; set; }
        public Expirable BoardLitesExist { get; set; }
        public Dictionary<long, Expirable> Archives { get; set; }
        public Stack<BoardLite> ConnectedBoardHistory { get; set; }
    }
}
