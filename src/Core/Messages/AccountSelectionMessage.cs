/*
 * Messenger message reporting an account selection status and the organization host name;
 * AccountsViewModel publishes it only for Authorized and Unauthorized results.
 */
using JalvaLix.Core.Enums;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class AccountSelectionMessage : TinyMessageBase
	{
		public AccountSelectionMessage(object sender, AccountSelectionStatus accountSelectionStatus, string hostname) : base(sender)
		{
			AccountSelectionStatus = accountSelectionStatus;
			Hostname = hostname;
		}

		public AccountSelectionStatus AccountSelectionStatus { get; private set; }
		public string Hostname { get; private set; }
	}
}
