/*
 * Entry keyed by Id that wraps one Comment.
 */
namespace JalvaLix.Core.Domain
{
	public class OfflineComment : IId<long>
	{
		public OfflineComment()
		{
		}
        
		public long Id { get; set; }

		public Comment Comment { get; set; }
	}
}
