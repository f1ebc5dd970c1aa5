/*
 * Pairs a lane with its WIP state and orders pairs by WIP state alone, ignoring the lane.
 */
using System;

namespace JalvaLix.Core.Domain {

	public class LaneWithWipState : IComparable<LaneWithWipState> {

		public LaneWithWipState() {}

		public Lane Lane { get; set; }

		public WipState WipState { get; set; }

		public int CompareTo(LaneWithWipState other) {
			return this.WipState.CompareTo(other.WipState);
		}
		
		/// <summary>
		/// One shared instance whose Lane stays null.
		/// </summary>
		public static readonly LaneWithWipState NotSet = new LaneWithWipState() { WipState = WipState.None };
	}
}
