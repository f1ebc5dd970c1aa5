/*
 * TinyMessenger message naming one lane by its id, together with a flag saying whether that lane
 * should collapse.
 */
using System;

namespace JalvaLix.Core.Messages
{
	public class LaneToggleMessage : TinyMessenger.TinyMessageBase
	{
		public LaneToggleMessage (Object sender, long laneId, bool collapse) : base (sender)
		{
			LaneId = laneId;
			Collapse = collapse;
		}

		public long LaneId { get; private set; }

		public bool Collapse { get; private set; }
	}
}
