/*
 * Fields shared by board models: id, title, version and three lane groups (main, backlog and
 * archive), each with an optional top-level lane id. Nothing is initialized here, so the lists are
 * null until set.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
	public class BoardBase : IId<long>
	{
		public BoardBase()
		{
		}

		public long Id { get; set; }
        
		public string Title { get; set; }
        
        public List<Lane> Lanes { get; set; }
        public List<Lane> Backlog { get; set; }
		public List<Lane> Archive { get; set; }

		public List<long> TopLevelLaneIds { get; set; }
		public long? BacklogTopLevelLaneId { get; set; }
		public long? ArchiveTopLevelLaneId { get; set; }

		public string CardColorField { get; set; }

		public int Version { get; set; }

        public bool CardsLoaded { get; set; }

        public bool ArchiveLoaded { get; set; }
    }
}
