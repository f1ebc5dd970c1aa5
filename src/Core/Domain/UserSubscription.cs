/*
 * Plain record linking a user to a subscribed entity; every member is virtual.
 */
namespace JalvaLix.Core.Domain
{
	public class UserSubscription
	{
		public UserSubscription() { }

		public virtual long Id { get; set; }

		public virtual long SubscribedEntityId { get; set; }

		public virtual string SubscriptionType { get; set; }

		public virtual long UserId { get; set; }
	}
}
