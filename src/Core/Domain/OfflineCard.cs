using JalvaLix.Core.Domain;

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
	}
}
