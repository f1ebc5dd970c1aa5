using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// Layout model of one lane: a leaf lane holds a grid of cards Width columns wide under its
	/// header; a parent lane holds its child lanes side by side, or stacked when its orientation is
	/// horizontal. Sizes are in BoardMeasures units.
	/// </summary>
	public abstract class LaneViewModelBase<T> : ILaneViewModel where T : LaneViewModelBase<T>
	{
		protected readonly Board _board;
		protected readonly Lane _lane;
		protected readonly List<Lane> _childLanes;
		protected readonly List<Lane> _siblingLanes;
		protected readonly int _cardSpacing;
		protected readonly ActionContext _actionContext;
		protected Size _measuredSize = Size.Empty;
		readonly bool _canAddCard;

		protected LaneViewModelBase(Board board, Lane lane, int cardSpacing, ActionContext actionContext)
		{
			_board = board;
			_lane = lane;
			_cardSpacing = cardSpacing;
			_actionContext = actionContext;
			_childLanes = Lanes.Where(l => l.ParentLaneId == lane.Id).OrderBy(l => l.Index).ToList();
			_siblingLanes = Lanes.Where(l => l.ParentLaneId == lane.ParentLaneId && l.Id != lane.Id).OrderBy(l => l.Index).ToList();
			_canAddCard = TinyIoCContainer.Current.Resolve<ISecurityService>().HasPermission(actionContext.UserContext.User, BoardAction.AddCard, board);
			IsLoaded = true;
		}

		public abstract List<Lane> Lanes { get; }
		public abstract List<ILaneViewModel> ChildLaneViewModels { get; }
		public abstract List<ILaneViewModel> SiblingLaneViewModels { get; }

		public long LaneId { get { return _lane.Id; } }
		public Lane Lane { get { return _lane; } }
		public virtual string Title { get { return _lane.Title; } }
		public virtual bool Collapsable { get { return false; } }
		public bool IsOpen { get; set; }
		public bool IsLoaded { get; set; }
		public int Depth { get { return Lanes.GetDepthFor(_lane); } }
		public bool IsLeaf { get { return _lane.IsLeaf(); } }
		public IList<Card> Cards { get { return _lane.Cards ?? new List<Card>(); } }

		/// <summary>
		/// Cards of this lane and of all lanes below it.
		/// </summary>
		public int TotalCardCount { get { return Cards.Count + _lane.GetDescendents(Lanes).Sum(l => l.Cards?.Count ?? 0); } }

		public bool BaseWipOnCardSize { get { return _board.BaseWipOnCardSize; } }
		public bool HasWip { get { return _lane.HasWip(); } }
		public WipState WipState { get { return _lane.GetWipState(Lanes, BaseWipOnCardSize); } }
		public string WipText { get { return string.Format("{0}/{1}", _lane.GetWip(Lanes, BaseWipOnCardSize), _lane.CardLimit); } }

		/// <summary>
		/// The worst WIP state of this lane and its ancestors.
		/// </summary>
		public WipState InheritedWipState { get { return Lanes.GetAncestorsFor(_lane).Concat(new[] { _lane }).Max(l => l.GetWipState(Lanes, BaseWipOnCardSize)); } }

		/// <summary>
		/// Leaf lanes outside the archive show an add (or drop) tile after their cards when the
		/// user may add cards.
		/// </summary>
		public bool ShowAddCard { get { return IsLeaf && _lane.ClassType != LaneClassType.Archive && _canAddCard; } }
		public bool ShowDropLaneIndicator { get { return _lane.IsDefaultDropLane; } }
		public bool ShowDrillthroughDoneLaneIndicator { get { return _lane.IsDrillthroughDoneLane; } }

		public int Margin { get { return BoardMeasures.LaneSpacing; } }

		/// <summary>
		/// Number of card columns.
		/// </summary>
		public int Width { get { return Math.Max(1, (int)_lane.Width); } }

		public int MeasuredContentHeight { get; private set; }

		/// <summary>
		/// Measured on first read when Measure has not run yet.
		/// </summary>
		public Size MeasuredSize
		{
			get
			{
				if (_measuredSize.IsEmpty)
					Measure();
				return _measuredSize;
			}
		}

		int HeaderHeight { get { return (Depth == 0 ? BoardMeasures.TopLaneHeaderHeight : BoardMeasures.LaneHeaderHeight) + BoardMeasures.LaneSpacing * 2; } }

		bool Stacked { get { return _lane.Orientation == Orientation.Horizontal; } }

		List<T> Children { get { return ChildLaneViewModels.Cast<T>().ToList(); } }

		public virtual Size Measure()
		{
			var children = Children;
			if (IsLeaf || children.Count == 0)
			{
				var rows = Math.Max(1, (Cards.Count + (ShowAddCard ? 1 : 0) + Width - 1) / Width);
				MeasuredContentHeight = rows * (BoardMeasures.CardHeight + _cardSpacing) + BoardMeasures.LaneSpacing * 2;
				_measuredSize = new Size(Width * (BoardMeasures.CardWidth + _cardSpacing) + Margin * 2, HeaderHeight + MeasuredContentHeight + Margin * 2);
				return _measuredSize;
			}

			var sizes = children.Select(c => c.Measure()).ToList();
			_measuredSize = Stacked
				? new Size(sizes.Max(s => s.Width), HeaderHeight + sizes.Sum(s => s.Height))
				: new Size(sizes.Sum(s => s.Width), HeaderHeight + sizes.Max(s => s.Height));
			return _measuredSize;
		}

		/// <summary>
		/// Measures the lane, then stretches it to the available height: a leaf grows its card
		/// area, side-by-side children all take the height, stacked children give it to the last.
		/// </summary>
		public virtual Size Measure(Size availableSize)
		{
			var size = Measure();
			var extra = availableSize.Height - size.Height;
			if (extra <= 0)
				return size;

			var children = Children;
			if (IsLeaf || children.Count == 0)
			{
				MeasuredContentHeight += extra;
			}
			else if (Stacked)
			{
				var last = children.Last();
				last.Measure(new Size(last.MeasuredSize.Width, last.MeasuredSize.Height + extra));
			}
			else
			{
				children.ForEach(c => c.Measure(new Size(c.MeasuredSize.Width, availableSize.Height - HeaderHeight)));
			}

			_measuredSize = new Size(size.Width, availableSize.Height);
			return _measuredSize;
		}
	}
}
