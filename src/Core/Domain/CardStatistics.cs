/*
 * Serializable record keyed by Id holding per-board statistics; the list starts empty, not null.
 */
using System;
using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
	[Serializable]
	public class CardStatistics : IId<long>
	{
		public CardStatistics()
		{
			Boards = new List<BoardStatistic>();
		}

		public long Id { get; set; }
		public List<BoardStatistic> Boards { get; set; }
	}
}
