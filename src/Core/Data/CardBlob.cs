/*
 * Wraps a Card under a long identity and, after base setup, copies its board, lane, parent and
 * current task-board ids and board version into separate properties.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class CardBlob : IdentityBlob<long, Card>
	{
		public CardBlob ()
		{
		}

        public long BoardId { get; set; }

        public long LaneId { get; set; }

        public long? ParentTaskBoardId { get; set; }

        public long? CurrentTaskBoardId { get; set; }

        public int BoardVersion { get; set; }

        public override void Initialize(Card value)
        {
            base.Initialize(value);

            // These five values are value types, so later changes to the Card do not reach the
            // blob.
            this.BoardId = value.BoardId;
            this.LaneId = value.LaneId;
            this.ParentTaskBoardId = value.ParentTaskboardId;
            this.CurrentTaskBoardId = value.CurrentTaskBoardId;
            this.BoardVersion = value.BoardVersion;
        }
	}
}
