/*
 * Plain data holders for a list of lanes, each identified only by title.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.API.DTO
{
	public class WipLaneDto
	{
		public WipLaneDto()
		{
		}

		public string laneTitle { get; set; }
	}

	public class WipLaneData
	{
		public WipLaneData()
		{
		}

		public List<WipLaneDto> lanes { get; set; }
	}
}
