/*
 * Pairs an account status with an optional host name that defaults to null; both properties stay
 * settable after construction.
 */
using JalvaLix.Core.Enums;

namespace JalvaLix.Core.Models
{
	public partial class AccountStatusResult
	{
		public AccountStatusResult(AccountStatus accountStatus, string hostname = null)
		{
			AccountStatus = accountStatus;
			Hostname = hostname;
		}

		public AccountStatus AccountStatus { get; set; }
		public string Hostname { get; set; }
	}	
}
