/*
 * Account state, telling whether selection, hostname or login is still needed.
 */
namespace JalvaLix.Core.Enums
{
	public enum AccountStatus
	{
		AccountSelectionRequired, 
		AccountSelectionRequiredForFailedToken,
		HasCurrentAccount,
		HostnameRequired, 
		LoginRequired,
		LoginCancelled,
		LoginFailed
	}
}
