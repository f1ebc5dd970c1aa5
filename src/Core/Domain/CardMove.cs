using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// A card move waiting to be sent: the card on its board, the target lane and position, and
	/// the WIP override comment, if one was given.
	/// </summary>
	public class CardMove
	{
		public long CardId { get; set; }

		public long BoardId { get; set; }

		public long LaneId { get; set; }

		public int Position { get; set; }

		public string WipOverrideComment { get; set; }

		/// <summary>
		/// A deep copy of the move to send, so the stored one stays as queued.
		/// </summary>
		public CardMove Reconstitute()
		{
			return this.Copy();
		}
	}
}
