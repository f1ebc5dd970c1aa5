using System;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// The server's roll-up of the cards connected to a card; ParentCard holds that card's own
	/// dates.
	/// </summary>
	[Serializable]
	public class DrillThroughStatistics
	{
		public DrillThroughStatistics()
		{
		}

		public int TotalNumberOfCards { get; set; }
		public int TotalSizeOfCards { get; set; }
		public int TotalSizeOfCardsStarted { get; set; }
		public int TotalSizeOfCardsNotStarted { get; set; }
		public int TotalSizeOfCardsCompleted { get; set; }
		public decimal TotalProgressPercentage { get; set; }

		public int BlockedCards { get; set; }
		public int NumberOfCardsPastDue { get; set; }
		public bool IsAnyCardProjectedFinishDatePastParentCardProjectedFinishedDate { get; set; }

		public string ProjectedStartDate { get; set; }
		public string ProjectedFinishDate { get; set; }
		public string ActualStartDate { get; set; }
		public string ActualFinishDate { get; set; }

		public DrillThroughStatisticsCard ParentCard { get; set; }
	}
}
