/*
 * Outcome of account selection: canceled, authorized, unauthorized, unauthorized token or error.
 */
namespace JalvaLix.Core.Enums
{
	public enum AccountSelectionStatus
	{
		Canceled,
		Authorized,
		Unauthorized,
		UnauthorizedToken,
		Error
	}
}
