/*
 * A serializable pairing of a board id with the connection statistics for that board.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class BoardStatistic
    {
        public BoardStatistic()
        {

        }

        public long BoardId { get; set; }

        public ConnectionStatistics CardStats { get; set; }
    }
}
