/*
 * Models a board lane and computes its work in progress (WIP) against its card limit. WIP is the
 * number or total size of the lane's own cards or, for a lane with no cards, the summed WIP of its
 * child lanes, looked up by id in a lane list the caller supplies. Each computed total, sub-lane
 * list and WIP state is cached on the instance and never reset, so a Lane reflects its cards and
 * lanes as they were when first asked. CalculateInheritedWipStatewithCard builds on these to
 * predict how adding a card would affect the lane and its ancestors.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
	[DebuggerDisplay("{GetType().Name,nq} [{Id}] {Title} {Type} {ClassType}")]
	public class Lane
	{
		private int? cardLimit;
		/// <summary>
		/// These caches are filled on first use and never cleared, so they stay fixed even if Cards
		/// or the lane list change later.
		/// </summary>
		private List<Lane> _sublanes;
		private int? _totalCardCountByCardSize;
		private int? _totalCardCountByCardCount;
		private int? _wip;
		private WipState? _wipState;

		public Lane()
		{
			Cards = new List<Card>();
		}

		public long Id { get; set; }

		public int Index { get; set; }

		public bool Active { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public LaneClassType ClassType { get; set; }

		public LaneType Type { get; set; }

		public long? ActivityId { get; set; }

		public long? CardContextId { get; set; }

		public string ActivityName { get; set; }

		public short Width { get; set; }

		public long ParentLaneId { get; set; }

		public IList<Card> Cards { get; set; }

		public Orientation Orientation { get; set; }

		public List<long> ChildLaneIds { get; set; }

		public List<long> SiblingLaneIds { get; set; }

		public long? TaskBoardId { get; set; }

		public bool IsDrillthroughDoneLane { get; set; }

		public bool IsDefaultDropLane { get; set; }

		/// <summary>
		/// Reading never yields null: an unset limit reads as 0, so the WIP comparisons treat it as
		/// a limit of zero.
		/// </summary>
		public int? CardLimit
		{
			get { return cardLimit ?? 0; }
			set { cardLimit = value; }
		}

		public string LaneState
		{
			get
			{
				// Reading LaneState replaces a null ChildLaneIds with an empty list, so the getter
				// changes the lane.
				if (ChildLaneIds == null)
					ChildLaneIds = new List<long>();

				if (ChildLaneIds.Count > 0 && ParentLaneId == 0)
					return "parent";
				if (ChildLaneIds.Count > 0 && ParentLaneId != 0)
					return "childParent";
				if (ChildLaneIds.Count == 0 && ParentLaneId == 0)
					return "lane";
				if (ChildLaneIds.Count == 0 && ParentLaneId != 0)
					return "child";

				return "lane";
			}
		}

		/// <summary>
		/// The first call fixes the value; later calls return it whatever lanes or
		/// baseWipOnCardSize they pass.
		/// </summary>
		public int GetWip(List<Lane> lanes, bool baseWipOnCardSize)
		{
			if (!_wip.HasValue)
			{
				_wip = baseWipOnCardSize
					? GetTotalCardCountByCardSize(lanes)
					: GetTotalCardCountByCardCount(lanes);
			}
			return _wip.Value;
		}

		/// <summary>
		/// The state is cached after the first call as well, and is None whenever
		/// LaneHelper.HasWip(this) is false, whatever the counts.
		/// </summary>
		public WipState GetWipState(List<Lane> lanes, bool baseWipOnCardSize)
		{
			if (!_wipState.HasValue)
			{
				var currentWip = GetWip(lanes, baseWipOnCardSize);

			    // Example with a limit of 5: a WIP of 4 is Under, 5 is AtLimit and 6 is Over.
			    _wipState = !LaneHelper.HasWip(this)
			        ? WipState.None
					: CardLimit > currentWip
			            ? WipState.Under
			            : CardLimit == currentWip
			                  ? WipState.AtLimit
			                  : WipState.Over;
			}
			return _wipState.Value;
		}

		/// <summary>
		/// Predicts the state as if the card were added, without caching. The card adds its size
		/// when counting by size and the size is positive, else 1. Example: limit 5, WIP 4, card
		/// size 2 gives 6, so Over by size but 5, so AtLimit, by count.
		/// </summary>
		private WipState GetWipStateWithCard(Card card, List<Lane> lanes, bool baseWipOnCardSize)
		{
			int currentWip = GetWip(lanes, baseWipOnCardSize);

			int cardSize = baseWipOnCardSize && (card.Size > 0) ? card.Size : 1;
			int possibleWipState = currentWip + cardSize;

		    WipState wipState = !LaneHelper.HasWip(this)
			                        ? WipState.None
									: CardLimit > possibleWipState
									      ? WipState.Under
									      : CardLimit == possibleWipState
									            ? WipState.AtLimit
									            : WipState.Over;
			return wipState;
		}

		/// <summary>
		/// Returns NotSet when the card is already in this lane. Otherwise it rates this lane and
		/// each ancestor as if the card were added and takes the Max of the pairs, which rests on
		/// how LaneWithWipState compares.
		/// </summary>
		public LaneWithWipState CalculateInheritedWipStatewithCard(Card card, List<Lane> lanes, bool baseWipOnCardSize)
		{
			if (card.LaneId == Id)
				return LaneWithWipState.NotSet;

			var aancestors = LaneHelper.GetAncestorsFor(lanes, this).ToList();
			aancestors.Insert(0, this);
			var lanesWithWipstates = aancestors
				.Select(l => new LaneWithWipState { Lane = l, WipState = l.GetWipStateWithCard(card, lanes, baseWipOnCardSize) })
				.ToList();

			var maxedLongessLane = lanesWithWipstates.Max();

			// If both the card's current lane and this lane lie under the chosen lane, the move
			// stays inside it, so NotSet is returned.
			List<Lane> descendents = maxedLongessLane.Lane.GetDescendents(lanes).ToList();
			bool isOutofCFD = descendents.Any(d => d.Id == card.LaneId) && descendents.Any(d => d.Id == Id);

			return isOutofCFD ? LaneWithWipState.NotSet : maxedLongessLane;
		}

		/// <summary>
		/// Keeps ChildLaneIds order and drops ids with no matching lane; the cached result ignores
		/// lists passed later.
		/// </summary>
		List<Lane> GetSubLanes(List<Lane> lanes)
		{
			if (_sublanes == null)
			{
				_sublanes = (ChildLaneIds ?? new List<long>())
					.Join(lanes, id => id, l => l.Id, (id, l) => l)
					.ToList();
			}

			return _sublanes;
		}

		/// <summary>
		/// A lane holding any cards counts only its own; only an empty lane sums its sub-lanes,
		/// recursively. A size of 0 counts as 1, so sizes 0 and 3 give 4.
		/// </summary>
		int GetTotalCardCountByCardSize(List<Lane> lanes)
		{
			if (!_totalCardCountByCardSize.HasValue)
			{
			    _totalCardCountByCardSize = Cards.Any()
			        ? Cards.Sum(c => c.Size == 0 ? 1 : c.Size)
			        : GetSubLanes(lanes).Sum(l => l.GetTotalCardCountByCardSize(lanes));
			}
			return _totalCardCountByCardSize.Value;
		}

		/// <summary>
		/// Same rule by count: an empty lane whose sub-lanes hold 2 and 3 cards gives 5.
		/// </summary>
		int GetTotalCardCountByCardCount(List<Lane> lanes)
		{
			if (!_totalCardCountByCardCount.HasValue)
			{
			    _totalCardCountByCardCount = Cards.Any()
			        ? Cards.Count
			        : GetSubLanes(lanes).Sum(l => l.GetTotalCardCountByCardCount(lanes));
			}
			return _totalCardCountByCardCount.Value;

		}
	}

	/// <summary>
	/// Plain pair of a parent lane and its children; nothing here keeps the two consistent.
	/// </summary>
	public class LaneRelationship
	{
		public LaneRelationship()
		{
		}

		public Lane Parent { get; set; }

		public List<Lane> Children { get; set; }
	}
}
