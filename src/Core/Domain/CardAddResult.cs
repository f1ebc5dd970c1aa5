/*
 * Result of adding a card: its new id, the board version, lane and subscription, plus any new task
 * board and card context.
 */
namespace JalvaLix.Core.Domain
{
	public class CardAddResult
	{
        public CardAddResult()
        {
        }

		public long BoardVersion { get; set; }

		public Lane Lane { get; set; }

		public long CardId { get; set; }

		public UserSubscription CardSubscription { get; set; }
		
		public long NewTaskboardId { get; set; }
		
		public long CardContextId { get; set; }
		
		public string CardContextName { get; set; }
	}
}
