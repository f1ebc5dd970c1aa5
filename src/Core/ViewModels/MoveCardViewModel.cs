/*
 * Lets the user browse a board's lane hierarchy and choose a destination lane for a card.
 * Initialize resets the state, asks the lane service for the lane relationship around the card,
 * preselects the card's current lane and publishes LaneRelationshipLoadedMessage. NavigateUp and
 * NavigateDown replace LaneRelationship with the parent or child relationship and publish the same
 * message. GetMoveCardLanes wraps the current children for display and flags the selected one.
 * Lanes are matched by title when the task board is new and by id otherwise.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using TinyIoC;

#endregion

namespace JalvaLix.Core.ViewModels
{
	public class MoveCardViewModel
	{
		private readonly ILaneService _laneService;
		private Card _card;

		private Board _board;
		private TaskBoard _taskBoard;
		private readonly IMessageService _messageService;

		public MoveCardViewModel()
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_laneService = TinyIoCContainer.Current.Resolve<ILaneService>();
		}

		public void Initialize(Card card, Board board, TaskBoard taskBoard)
		{
			// Resetting the relationship and selection keeps a reused instance from carrying state
			// from an earlier card.
			LaneRelationship = new LaneRelationship();
			SelectedLane = null;
			_card = card;
			_board = board;
			_taskBoard = taskBoard;
			GetRelationship();
		}

		public Lane SelectedLane { get; set; }

		public LaneRelationship LaneRelationship { get; set; }

		public bool CanNavigateUp
		{
			get
			{
                return LaneRelationship != null && LaneRelationship.Parent != null;
			}
		}

        private bool IsNewTaskboard
        {
            get
            {
                return _taskBoard != null && _taskBoard.IsNew;
            }
        }

        public void NavigateUp()
        {
            if (LaneRelationship == null || LaneRelationship.Parent == null) return;
            GetRelationship(LaneRelationship.Parent, true);
        }

        public void NavigateDown(Lane lane)
        {
			GetRelationship(lane, false);
        }

		public List<MoveCardLane> GetMoveCardLanes()
		{
			// A null Children list yields an empty list rather than an exception.
			var moveCardLanes = LaneRelationship.Children.AsMoveCardLaneList();

			// SelectedLane is kept across navigation, so it is flagged only when it appears among
			// the current level's children.
			if (SelectedLane != null)
			{
				// A new task board's lanes are matched by title, otherwise by id.
				Func<MoveCardLane, bool> selectedPredicate = mcl => IsNewTaskboard ? mcl.Lane.IsMatchByTitle(SelectedLane) : mcl.Lane.IsMatchById(SelectedLane);
                var selectedLane = moveCardLanes.FirstOrDefault(selectedPredicate);

				if (selectedLane != null)
					selectedLane.Selected = true;
			}

			return moveCardLanes;
		}

		public bool HasSelectionChanged(Card card, Lane selectedItem)
		{
			// Returns true when the chosen lane does not match the card's lane, using the same
			// title-or-id rule as selection.
			return IsNewTaskboard ? !selectedItem.IsMatchByTitle(card) : !selectedItem.IsMatchById(card);
		}

		private void GetRelationship(Lane lane, bool parentRelationship = false)
		{
		    LaneRelationship = parentRelationship 
                ? _laneService.GetParentRelationship(_board, lane) 
				: _laneService.GetChildRelationship(_board, _taskBoard, lane);

		    // Navigation does not call SetSelectedItem, so the previous SelectedLane is left as it
		    // was.
		    _messageService.Publish(new LaneRelationshipLoadedMessage(this));
		}

        private void GetRelationship()
		{
            LaneRelationship = _laneService.GetRelationship(_board, _taskBoard, _card);

            SetSelectedItem();
            _messageService.Publish(new LaneRelationshipLoadedMessage(this));
		}


	    public void SetSelectedItem()
        {
			// A new card on an existing board has no current lane to preselect; on a new task
			// board the title match is still tried.
			if (!IsNewTaskboard && _card.IsNew) return;

            if (LaneRelationship == null) 
            {
                log.Error("LaneRelationship was null when trying to set selected item.");
                return;
            }

            var children = LaneRelationship.Children;
            var selectedItem = IsNewTaskboard
                ? LaneRelationship.Children.GetMatchByTitle(_card)
                : children.GetMatchById(_card);
            
            // When no child matches, the SelectedLane from before is kept.
            if (selectedItem == null) return;
            
            SelectedLane = selectedItem;
        }

	    private static readonly ILog log = LogManager.GetLogger(typeof(MoveCardViewModel));
	}

    /// <summary>
    /// Pairs a lane with a selection flag for display; Selected defaults to false.
    /// </summary>
    public class MoveCardLane
    {
        public MoveCardLane() { }

        public bool Selected { get; set; }
        public Lane Lane { get; set; }
    }

    public static class MoveCardLaneHelper
    {
        /// <summary>
        /// Wraps each lane in order, and returns an empty list for a null input.
        /// </summary>
        public static List<MoveCardLane> AsMoveCardLaneList(this List<Lane> list)
        {
            var newList = new List<MoveCardLane>();

            if (list != null)
            {
                list.ForEach(l => newList.Add(new MoveCardLane { Lane = l }));
            }

            return newList;
        }
    }
}
