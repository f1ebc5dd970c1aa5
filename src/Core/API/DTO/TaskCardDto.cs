/*
 * Plain data holder for a task card in the API's shape, with lowercase member names,
 * string-encoded dates and identifiers, and an optional nested external link; TaskCardMap fills it
 * from a domain Card.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.API.DTO
{
	public class TaskCardDto
	{
		public TaskCardDto()
		{
		}

		public string typeId { get; set; }
		/// <summary>
		/// Nullable, so an absent index can be told apart from zero.
		/// </summary>
		public int? index { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public string laneTitle { get; set; }
		public string plannedStart { get; set; }
		public string plannedFinish { get; set; }
		public string priority { get; set; }
		public int size { get; set; }
		public string blockReason { get; set; }
		public List<string> assignedUserIds { get; set; }
		public List<string> tags { get; set; }
		public string customId { get; set; }
		public string customIconId { get; set; }

		public ExternalLinkDto externalLink { get; set; }
		public string wipOverrideComment { get; set; }
	}
}
