/*
 * Holds fixed sizes for board views: lane header text and indicators, collapsed lane count and
 * spinner, the fold icon and its margins, card size, and the selection check. The views shown pass
 * sizes through ViewUtility.ConvertToDIPs and text sizes through ConvertToSPs, so these are
 * unscaled values.
 */
namespace JalvaLix.Droid
{
	public static class BoardConstants
	{	
		public static readonly int LaneHeaderTitleTextSize 							= 16;
		public static readonly int LaneHeaderWipPadding 							= 2;
		public static readonly int LaneHeaderWipMinWidth 							= 22;
		public static readonly int LaneHeaderWipTextSize 							= 14;
		public static readonly int LaneHeaderDropLaneIndicatorSize					= 20;
		public static readonly int LaneHeaderDrillthroughDoneLaneIndicatorSize		= 16;
		public static readonly int LaneHeaderDrillthroughDoneLaneIndicatorMargin	= 4;
		public static readonly int CollapsedLaneCountSize 							= 32;
		public static readonly int CollapsedLaneCountTextSize 						= 12;
		/// <summary>
		/// Matches the count circle (32) so the spinner and the count take the same square when
		/// they swap. Static initializers run in textual order, so this must stay below
		/// CollapsedLaneCountSize or it would read 0.
		/// </summary>
		public static readonly int CollapsedLaneActivityIndicatorSize 				= CollapsedLaneCountSize;
		public static readonly int CollapseableLaneImageSize 						= 20;
		public static readonly int CollapseableLaneImageTopMargin 					= 10;
		public static readonly int CollapseableLaneImageBottomMargin 				= 10;
		public static readonly int CardLayoutWidth 									= 145;
		public static readonly int CardLayoutHeight 								= 100;
		/// <summary>
		/// 100 + 10 = 110.
		/// </summary>
		public static readonly int CardLayoutHeightWithMargin 						= CardLayoutHeight + 10;
		
		public static readonly int SelectedCheckWidth 			= 35;
		public static readonly int SelectedCheckHeight 			= 28;
	}
}
