/*
 * Extension methods for lanes: title and id matching against cards or other lanes, lookups in lane
 * lists, and walks up and down the parent and child links to find depth, ancestors and
 * descendants. A list of lanes can also be given its cards by LaneId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Utility
{
   
	public static class LaneHelper
    {
        public static bool IsMatchByTitle(this Lane lane, Card card)
        {
            return lane.IsMatchByTitle(card.LaneTitle);
        }

        public static bool IsMatchByTitle(this Lane lhs, Lane rhs)
        {
            return lhs.IsMatchByTitle(rhs.Title);
        }
        
        private static bool IsMatchByTitle(this Lane lane, string laneTitle)
        {
            // Titles match ignoring case under the current culture, so results can differ between
            // cultures.
            return string.Equals(lane.Title, laneTitle, StringComparison.CurrentCultureIgnoreCase);
        }

        public static Lane GetMatchByTitle(this IEnumerable<Lane> lanes, Card card)
        {
            return lanes.GetMatchByTitle(card.LaneTitle);
        }

        private static Lane GetMatchByTitle(this IEnumerable<Lane> lanes, string laneTitle)
        {
            // SingleOrDefault returns null when no title matches and throws when two lanes share a
            // title, ignoring case.
            return lanes.SingleOrDefault(lane => string.Equals(lane.Title, laneTitle, StringComparison.CurrentCultureIgnoreCase));
        }

        public static bool IsMatchById(this Lane lane, Card card)
        {
            return lane.Id == card.LaneId;
        }

        public static bool IsMatchById(this Lane lhs, Lane rhs)
        {
            return lhs.Id == rhs.Id;
        }

        public static Lane GetMatchById(this IEnumerable<Lane> lanes, Card card)
        {
            return lanes.GetMatchById(card.LaneId);
        }

        private static Lane GetMatchById(this IEnumerable<Lane> lanes, long laneId)
        {
            // Returns null when no lane has the id and throws on duplicate ids.
            return lanes.SingleOrDefault(lane => lane.Id == laneId);
        }

		public static bool IsLeaf(this Lane lane)
		{
			// Only these two state strings count as leaves; any other value, including null, does
			// not.
			return lane.LaneState == "child" || lane.LaneState == "lane";
		}

		public static bool IsTopLevel(this Lane lane)
		{
			// A ParentLaneId of 0 marks a lane with no parent.
			return lane.ParentLaneId == 0;
		}

		public static int GetDepthFor(this List<Lane> lanes, Lane lane)
		{
			var currentLane = lane;
			// Starts at -1 because the loop also counts the final step that finds no parent. If no
			// lane has Id 0, a top-level lane gives 0 and its child gives 1.
			var depth = -1;

			while (currentLane != null)
			{
				currentLane = lanes.SingleOrDefault(l => l.Id == currentLane.ParentLaneId);
				depth++;
			}

			return depth;
		}

        public static void SetCards(this List<Lane> lanes, List<Card> cards)
        {
            foreach(var lane in lanes)
            {
                // Each lane's Cards is replaced with a new list, so a lane with no matching cards
                // ends up with an empty list, not null.
                lane.Cards = cards.Where(c => c.LaneId == lane.Id).ToList();
            }
        }

        public static bool HasWip(this Lane lane)
        {
            // A null or zero CardLimit both mean no work-in-progress limit.
            return lane.CardLimit != null && lane.CardLimit.Value > 0;
        }

		public static IEnumerable<Lane> GetAncestorsFor(this List<Lane> lanes, Lane lane)
		{
			var parents = new List<Lane>();

			// Each step looks up the parent of the lane added last. For C under B under top-level
			// A, the result is [B, A], nearest first.
			for (var currentLane = lane; currentLane.ParentLaneId != 0; currentLane = parents.Last())
			{
				Lane parent = lanes.GetMatchById(currentLane.ParentLaneId);
				parents.Add(parent);
			}

			return parents;
		}

		public static IEnumerable<Lane> GetDescendents(this Lane lane, IEnumerable<Lane> lanes)
		{
			// A null ChildLaneIds is treated as no children. Join keeps only ids found in lanes,
			// so unknown child ids are dropped.
			var childLanes = lanes.Join(lane.ChildLaneIds ?? new List<long>(), l => l.Id, i => i, (l, i) => l);
			var childLanesList = new List<Lane>();
			childLanesList.AddRange(childLanes);

			foreach (var childLane in childLanes)
			{
				// Depth-first: all direct children come first in the list, then each child's
				// descendants in turn.
				childLanesList.AddRange(childLane.GetDescendents(lanes));
			}

			return childLanesList;
		}
    }
}
