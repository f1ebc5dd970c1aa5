/*
 * View model for a lane in the board's active lane list. It adds nothing beyond the base class
 * except building child and sibling wrappers of the same type. Unlike the backlog and archive
 * versions, it has no open state and no collapse-aware measuring.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	public class LaneViewModel : LaneViewModelBase<LaneViewModel>
	{
		/// <summary>
		/// Filled once on first access and reused afterwards, so lanes added to the child or
		/// sibling lists after that are not wrapped.
		/// </summary>
		List<ILaneViewModel> _childLaneViewModels;
		List<ILaneViewModel> _siblingLaneViewModels;

		public LaneViewModel (Board board, Lane lane, int cardSpacing, ActionContext actionContext)
			:base(board, lane, cardSpacing, actionContext)
		{
		}

		public override List<Lane> Lanes {
			get {
				return _board.Lanes;
			}
		}

		public override List<ILaneViewModel> ChildLaneViewModels {
			get {
				if ((_childLaneViewModels == null))
					_childLaneViewModels = _childLanes.Select (l => new LaneViewModel (_board, l, _cardSpacing, _actionContext)).Cast<ILaneViewModel> ().ToList ();

				return _childLaneViewModels;
			}
		}

		public override List<ILaneViewModel> SiblingLaneViewModels {
			get {
				if ((_siblingLaneViewModels == null))
					_siblingLaneViewModels = _siblingLanes.Select (l => new LaneViewModel (_board, l, _cardSpacing, _actionContext)).Cast<ILaneViewModel> ().ToList ();

				return _siblingLaneViewModels;
			}
		}
	}
}
