/*
 * View model for a lane in the board's backlog list, built the same way as the other lane view
 * models. Child and sibling wrappers are created once on first access and copy this lane's IsOpen
 * value at that moment. Only top-level backlog lanes can collapse. When collapsed and closed, both
 * Measure overloads return the fixed collapsed width and store it in _measuredSize.
 */
using System.Collections.Generic;
using System.Drawing;
using JalvaLix.Core.Domain;
using System.Linq;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
	public class BackLogLaneViewModel : LaneViewModelBase<BackLogLaneViewModel>
	{
		/// <summary>
		/// Cached wrappers. A later IsOpen change on this lane is not passed to wrappers already
		/// created.
		/// </summary>
		List<ILaneViewModel> _childLaneViewModels;
		List<ILaneViewModel> _siblingLaneViewModels;

		public BackLogLaneViewModel (Board board, Lane lane, bool isOpen, int cardSpacing, ActionContext actionContext)
			: base(board, lane, cardSpacing, actionContext)
		{
			IsOpen = isOpen;
		}

		public override List<Lane> Lanes {
			get {
				return _board.Backlog;
			}
		}

		public override List<ILaneViewModel> ChildLaneViewModels {
			get {
				if ((_childLaneViewModels == null))
					_childLaneViewModels = _childLanes.Select (l => new BackLogLaneViewModel (_board, l, IsOpen, _cardSpacing, _actionContext)).Cast<ILaneViewModel>().ToList();

				return _childLaneViewModels;
			}
		}

		public override List<ILaneViewModel> SiblingLaneViewModels {
			get {
				if ((_siblingLaneViewModels == null))
					_siblingLaneViewModels = _siblingLanes.Select (l => new BackLogLaneViewModel (_board, l, IsOpen, _cardSpacing, _actionContext)).Cast<ILaneViewModel>().ToList();

				return _siblingLaneViewModels;
			}
		}

		public override bool Collapsable {
			get {
				return _lane.IsTopLevel ();
			}
		}

		/// <summary>
		/// Base height is kept and only the width shrinks to CollapsedLaneWidth.
		/// </summary>
		public override Size Measure()
		{
			var size = base.Measure ();

			if ( Collapsable && !IsOpen )
			{
				size = new Size ( BoardMeasures.CollapsedLaneWidth, size.Height );
				_measuredSize = size;
			}

			return size;
		}

		/// <summary>
		/// The base measure is not run for a collapsed lane, and the height is taken from
		/// availableSize.
		/// </summary>
		public override Size Measure ( Size availableSize )
		{
			if ( Collapsable && !IsOpen )
			{
				var size = new Size ( BoardMeasures.CollapsedLaneWidth, availableSize.Height );
				_measuredSize = size;
				return size;
			}

			return base.Measure ( availableSize );
		}
	}
}
