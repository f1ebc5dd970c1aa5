/*
 * Holds a cached task board's version and whether its cards were loaded, fixed at construction.
 */
using System;

namespace JalvaLix.Core.Domain.State
{
    public class TaskBoardState
    {
        public TaskBoardState(int version, bool hasCards)
        {
            Version = version;
            HasCards = hasCards;
        }

        public int Version { get; private set; }
        public bool HasCards { get; private set; }
    }
}
