using System;

namespace JalvaLix.Core.Domain
{
	[Flags]
	public enum LaneType
	{
		Unknown = 0x00,
		Ready = 0x01,
		InProcess = 0x02,
		Completed = 0x03,
		Untyped = 0x63,
		Backlog = 0x04,
		Archive = 0x08
	}
}
