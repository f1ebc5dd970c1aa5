/*
 * Messenger payload carrying a MoveCardState snapshot and, optionally, the destination lane's WIP
 * state such as SelectDestination returns. The WIP state is null when not given.
 */
using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class MoveCardMessage : TinyMessageBase
    {
        public MoveCardMessage(object sender, MoveCardState state, LaneWithWipState laneWithWipState = null) : base(sender)
        {
            State = state;
            LaneWithWipState = laneWithWipState;
        }

        public MoveCardState State { get; private set; }
        public LaneWithWipState LaneWithWipState { get; private set; }
    }
}
