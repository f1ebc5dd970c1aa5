namespace JalvaLix.Core
{
	/// <summary>
	/// Board layout sizes in density-independent units.
	/// </summary>
	public static class BoardMeasures
	{
		public const int LaneSpacing = 4;
		public const int CardWidth = 145;
		/// <summary>
		/// Card height with its bottom margin.
		/// </summary>
		public const int CardHeight = 110;
		public const int LaneHeaderHeight = 32;
		public const int TopLaneHeaderHeight = 40;
		public const int TopLaneHeaderHeightWithSpacing = TopLaneHeaderHeight + LaneSpacing * 2;
		public const int CollapsedLaneWidth = 48;
		public const int CollapsedLaneWidthWithSpacing = CollapsedLaneWidth + LaneSpacing * 2;
	}
}
