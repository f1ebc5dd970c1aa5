/*
 * Holds one card's id, blocked flag, size and four schedule dates as a serializable record, with
 * the dates kept as strings.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class DrillThroughStatisticsCard
    {
        public DrillThroughStatisticsCard()
        { 
        }

        public long Id { get; set; }
        public bool IsBlocked { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// No date format is enforced or parsed on any of these four strings.
        /// </summary>
        public string PlannedStartDate { get; set; }
        public string PlannedFinishDate { get; set; }
        public string ActualStartDate { get; set; }
        public string ActualFinishDate { get; set; }
    }
}
