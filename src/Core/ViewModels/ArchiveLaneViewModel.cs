/*
 * View model for a lane in the board's archive list. Child and sibling lanes are wrapped lazily,
 * each wrapper inheriting this lane's open and loaded flags as they are at creation. Top-level
 * archive lanes can collapse. A collapsed lane measures at the fixed collapsed width and records
 * that size in _measuredSize.
 */
using System.Collections.Generic;
using System.Drawing;
using JalvaLix.Core.Domain;
using System.Linq;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
	public class ArchiveLaneViewModel : LaneViewModelBase<ArchiveLaneViewModel>
	{
		/// <summary>
		/// Built on first access and then cached. Later changes to IsOpen or IsLoaded on this lane
		/// do not reach wrappers already built.
		/// </summary>
		List<ILaneViewModel> _childLaneViewModels;
		List<ILaneViewModel> _siblingLaneViewModels;

		public ArchiveLaneViewModel (Board board, Lane lane, bool isOpen, bool isLoaded, int cardSpacing, ActionContext actionContext)
			: base(board, lane, cardSpacing, actionContext)
		{
			IsOpen = isOpen;
			IsLoaded = isLoaded;
		}

		public override List<Lane> Lanes {
			get {
				return _board.Archive;
			}
		}

		public override List<ILaneViewModel> ChildLaneViewModels {
			get {
				if ( _childLaneViewModels == null )
					_childLaneViewModels = _childLanes.Select ( l => new ArchiveLaneViewModel ( _board, l, IsOpen, IsLoaded, _cardSpacing, _actionContext ) ).Cast<ILaneViewModel> ().ToList ();

				return _childLaneViewModels;
			}
		}

		public override List<ILaneViewModel> SiblingLaneViewModels {
			get {
				if ( _siblingLaneViewModels == null )
					_siblingLaneViewModels = _siblingLanes.Select ( l => new ArchiveLaneViewModel ( _board, l, IsOpen, IsLoaded, _cardSpacing, _actionContext ) ).Cast<ILaneViewModel> ().ToList ();

				return _siblingLaneViewModels;
			}
		}

		public override string Title {
			get {
				// At depth 0 the title is upper-cased, with a day count appended when open. For
				// example, lane "Archive" with ArchiveCardDays 30 gives "ARCHIVE (LAST 30 DAYS)"
				// when open and "ARCHIVE" when closed.
				if ( Depth == 0 )
				{
					var lastDaysCount = IsOpen ? string.Format ( " (Last {0} Days)", _board.ArchiveCardDays ) : string.Empty;
					return string.Format ( "{0}{1}", _lane.Title, lastDaysCount ).ToUpperInvariant ();
				}

				return _lane.Title;
			}
		}

		public override bool Collapsable {
			get {
				return _lane.IsTopLevel ();
			}
		}

		/// <summary>
		/// Keeps the height the base measure gives but replaces the width when collapsed and
		/// closed.
		/// </summary>
		public override Size Measure ()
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
		/// When collapsed and closed the base measure is skipped entirely, and the height comes
		/// straight from availableSize.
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
