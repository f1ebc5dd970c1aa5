/*
 * Entry keyed by Id that ties an attachment and its file path to a card and board.
 */
namespace JalvaLix.Core.Domain
{
	public class OfflineAttachment : IId<long>
	{
		public OfflineAttachment()
		{
		}

		public long Id { get; set; }
		
		public Card Card { get; set; }
		
		public Board Board { get; set; }
		
		public Attachment Attachment { get; set; }
		
		public string FilePath { get; set; }
	}
}
