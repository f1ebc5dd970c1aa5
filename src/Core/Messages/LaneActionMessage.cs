/*
 * Messenger payload for an action on a lane, carrying the lane's view model, the action type and a
 * position.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class LaneActionMessage : TinyMessageBase
    {
        /// <summary>
        /// Position defaults to int.MaxValue, the value MoveCardStateManager.SelectDestination
        /// treats as "place after the last card".
        /// </summary>
        public LaneActionMessage(object sender, ILaneViewModel laneViewModel, LaneActionType laneActionType, int position = int.MaxValue) : base(sender)
        {
            LaneViewModel = laneViewModel;
            Position = position;
            LaneActionType = laneActionType;
        }

        public ILaneViewModel LaneViewModel { get; private set; }
        public int Position { get; private set; }
        public LaneActionType LaneActionType { get; private set; }

        public override string ToString()
        {
            return string.Format("[LaneActionMessage: LaneId={0}, Position={1}, LaneActionType={2}]", LaneViewModel.LaneId, Position, LaneActionType);
        }
    }
}
