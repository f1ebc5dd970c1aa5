/*
 * Serializable totals for connected cards: counts and sizes by stage (started, not started,
 * completed), blocked and past-due counts, progress, and planned and actual dates kept as strings,
 * which ConnectionsService rewrites into the user's date format.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class ConnectionStatistics
    {
        public ConnectionStatistics()
        {
        }

        public int Count { get; set; }
        public int StartedCount { get; set; }
        public int NotStartedCount { get; set; }
        public int CompletedCount { get; set; }

        public int Size { get; set; }
        public int StartedSize { get; set; }
        public int NotStartedSize { get; set; }
        public int CompletedSize { get; set; }
        public decimal Progress { get; set; }

        public int BlockedCount { get; set; }
        public int PastDueCount { get; set; }

        public string PlannedStart { get; set; }
        public string PlannedFinish { get; set; }

        public string ActualStart { get; set; }
        public string ActualFinish { get; set; }
        public bool HasCardProjectedLate { get; set; }
    }
}
