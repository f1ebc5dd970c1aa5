/*
 * Reports that deleting a user's external storage failed, with a flag saying whether the account
 * used token authorization.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class DeleteUserExternalStorageFailedMessage : TinyMessageBase
	{
		public DeleteUserExternalStorageFailedMessage(object sender, bool isTokenAccount) : base(sender)
		{
			IsTokenAccount = isTokenAccount;
		}

		public bool IsTokenAccount { get; set; }
	}
}
