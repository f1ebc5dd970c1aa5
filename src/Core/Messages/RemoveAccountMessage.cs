/*
 * Requests removal of the account with the given user id, which is fixed at construction.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class RemoveAccountMessage : TinyMessageBase
	{
		readonly long userId;

		public RemoveAccountMessage(object sender, long userId) : base(sender)
		{
			this.userId = userId;
		}

		public long UserId
		{
			get { return this.userId; }
		}
	}
}
