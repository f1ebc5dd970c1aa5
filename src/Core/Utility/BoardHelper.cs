/*
 * Extension methods on Board that work across its three lane lists: backlog, active lanes and
 * archive. They clear cards, stamp board and lane details onto cards, find a card or lane by id,
 * pick a default card type, and answer board-level switches. InitializeCards copies board and lane
 * details onto each card, so a card carries its board's id, title and prefix without holding the
 * board. GetCard and GetLane search all three lists together, while ClearCards and AddCards touch
 * only the active lanes and backlog.
 */
using JalvaLix.Core.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaLix.Core.Utility
{
	public static class BoardHelper
	{
		/// <summary>
		/// Without the backlog, lanes is board.Lanes itself. With it, Union builds a new list
		/// without duplicate lanes. Either way the lane objects are shared, so their cards are
		/// cleared on the board.
		/// </summary>
		public static void ClearCards ( this Board board, bool includeBacklog = true )
		{
			var lanes = board.Lanes;

			if (includeBacklog)
			{
				lanes = lanes.Union ( board.Backlog ).ToList ();
			}

			lanes.ForEach ( l => l.Cards.Clear () );
		}

		public static void InitializeCards ( this Board board, List<Lane> lanes )
		{
			// No icon when class of service is off. Otherwise the choice is inverted: when cards
			// are coloured by class of service the type icon is shown, and for any other colour
			// field the class-of-service icon is shown.
			Func<Card, string> typeIcons = card =>
			{
				if ( !board.ClassOfServiceEnabled )
					return string.Empty;

				return board.CardColorField == "ClassOfService" ? card.TypeIconPath : card.ClassOfServiceIconPath;
			};

			foreach ( var lane in lanes )
			{
				foreach ( var card in lane.Cards )
				{
					card.Icon = typeIcons ( card );
					card.BoardId = board.Id;
					card.BoardTitle = board.Title;
					card.LaneTitle = lane.Title;
					card.ExternalCardIdPrefix = board.Prefix;
				}
			}
		}

		public static bool IsDrillThroughDoneLane ( this Board board, Lane lane )
		{
			return lane.IsDrillthroughDoneLane && board.EnableDrillThroughDoneLane && lane.IsTopLevel ();
		}

		/// <summary>
		/// The flagged default of the requested kind wins, otherwise the first type of that kind.
		/// First throws InvalidOperationException when the board has no type of that kind at all.
		/// </summary>
		public static CardType GetDefaultCardType ( this Board board, bool isTaskboardCard )
		{
			var taskTypes = board.CardTypes.Where ( ct => ct.IsTaskType ).ToList ();
			var cardTypes = board.CardTypes.Where ( ct => ct.IsCardType ).ToList ();

			var defaultType = isTaskboardCard ?
								taskTypes.FirstOrDefault ( ct => ct.IsDefaultTaskType ) :
								cardTypes.FirstOrDefault ( ct => ct.IsDefault );

			if ( defaultType != null )
				return defaultType;

			return isTaskboardCard ? taskTypes.First () : cardTypes.First ();
		}

		public static List<Lane> GetLanesFor ( this Board board, LaneClassType type )
		{
			switch ( type )
			{
				case LaneClassType.Backlog:
					return board.Backlog;
				case LaneClassType.Active:
					return board.Lanes;
				case LaneClassType.Archive:
					return board.Archive;
				default:
					throw new NotSupportedException ( string.Format ( "LaneClassType [{0}] is not supported", type ) );
			}
		}

		public static Card GetCard ( this Board board, long cardId )
		{
			// Searches backlog, then active lanes, then archive. Returns null when no card has the
			// id. SingleOrDefault throws if the id appears on more than one card.
			return board.Backlog.Concat ( board.Lanes ).Concat ( board.Archive ).SelectMany ( l => l.Cards ).SingleOrDefault ( c => c.Id == cardId );
		}

		public static Lane GetLane ( this Board board, long laneId )
		{
			return board.Backlog.Concat ( board.Lanes ).Concat ( board.Archive ).SingleOrDefault ( l => l.Id == laneId );
		}

		/// <summary>
		/// Sets the cards of every lane and backlog lane to the given cards with its lane id, in
		/// Index order.
		/// </summary>
		public static void AddCards ( this Board board, List<Card> cards )
		{
			// Cards are sorted by Index before being handed to SetCards. Archive lanes are not
			// included.
			board.Lanes.Union ( board.Backlog ).ToList ().SetCards ( cards.OrderBy ( c => c.Index ).ToList () );
		}

		public static bool ConnectionsEnabled ( this Board board )
		{
			return board.EnableDrillThroughBoards || board.EnableMultipleDrillThroughBoards;
		}
	}
}
