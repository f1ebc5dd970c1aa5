/*
 * Reports a failed user deletion, with a flag telling whether it was a token account.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class DeleteUserFailedMessage : TinyMessageBase
	{
		public DeleteUserFailedMessage(object sender, bool isTokenAccount) : base(sender)
		{
			IsTokenAccount = isTokenAccount;
		}

		public bool IsTokenAccount { get; set; }
	}
}
