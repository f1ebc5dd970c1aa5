/*
 * Lane type; Ready, InProcess and Completed are numbered 1 to 3.
 */
using System;

namespace JalvaLix.Core.Domain
{
	[Flags]
	public enum LaneType
	{
		Ready = 0x01,
		InProcess = 0x02,
		Completed = 0x03,
		Untyped = 0x63
	}
}
