/*
 * Navigation targets, including via-accounts variants and deep-link card or board targets.
 */
namespace JalvaLix.Core.Enums
{
	public enum Destination
	{
		None,
		Accounts,
		Login,
		LoginViaAccounts,
		MyBoards,
		MyCards,
		Hostname,
		HostnameViaAccounts,
        CardDetailsViaDeeplink,
        BoardViaDeeplink
	}
}
