/*
 * Part of AccountStatusResult holding the account status and a current-user flag.
 */
using JalvaLix.Core.Enums;

namespace JalvaLix.Core.Models
{
	public partial class AccountStatusResult
	{
		public AccountStatus Status { get; set; }
		public bool HasCurrentUser { get; set; }
	}
}
