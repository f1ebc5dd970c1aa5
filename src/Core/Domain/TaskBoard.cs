/*
 * Board type extending BoardBase with progress counts, versions and user subscriptions, plus a
 * factory for an unsaved starter board.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
	public class TaskBoard : BoardBase
	{
		public TaskBoard() { }

		public CardContext CardContext { get; set; }

		public int ProgressPercentage { get; set; }

		public int CompletedCardCount { get; set; }

		public int CompletedCardSize { get; set; }

		public int BoardVersion { get; set; }

		public int BoardThumbnailVersion { get; set; }

		public List<UserSubscription> UsersSubscription { get; set; }

		/// <summary>
		/// Excluded from data-contract serialization; true while Id is zero or negative, as for the
		/// board Default returns.
		/// </summary>
		[IgnoreDataMember]
		public bool IsNew
		{
			get { return Id <= 0; }
		}

		public static TaskBoard Default()
		{
		    var defaultLanes = new[]
		        {
		            new Lane {Title = CardProgress.Todo.ToString(), Type = CardProgress.Todo.AsLaneType()},
		            new Lane
		                {Title = CardProgress.Doing.ToString(), Type = CardProgress.Doing.AsLaneType()},
		            new Lane {Title = CardProgress.Done.ToString(), Type = CardProgress.Done.AsLaneType()}
		        };

		    return new TaskBoard()
		        {
					Id = 0,
		            Lanes = defaultLanes.ToList()
		        };
		}
	}
}
