using System.Runtime.Serialization;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// Offline copy of a card, stored with its task board parent card.
	/// </summary>
	public class OfflineCard : IId<long>
	{
		public OfflineCard()
		{
		}
        
		public long Id { get; set; }

		public Card Card { get; set; }
		
		public Card TaskBoardParentCard { get; set; }

		/// <summary>
		/// The queued save of Card: this entry when it holds a card, else null.
		/// </summary>
		[IgnoreDataMember]
		public OfflineCard CardUpdate { get { return Card != null ? this : null; } }

		/// <summary>
		/// The queued move of a card, or null.
		/// </summary>
		public CardMove CardMove { get; set; }

		/// <summary>
		/// A deep copy of the entry to send, so the stored one stays as queued.
		/// </summary>
		public OfflineCard Reconstitute()
		{
			return this.Copy();
		}
	}
}
