/*
 * A TinyMessenger message that carries a LaneType alongside the sender given to TinyMessageBase,
 * set once in the constructor and read through the LaneType property.
 */
using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class RefreshTasksTabMessage : TinyMessageBase
    {
        private readonly LaneType laneType;

        public RefreshTasksTabMessage(object sender, LaneType laneType)
            : base(sender)
        {
            this.laneType = laneType;
        }

        public LaneType LaneType { get { return laneType; } }
    }
}
