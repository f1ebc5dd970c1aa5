/*
 * Whether accounts were found and whether they authenticated, token accounts included.
 */
namespace JalvaLix.Core.Enums
{
	public enum AuthenticationResult
	{
		AccountsFoundAndAuthenticated, 
		AccountsFoundAndNotAuthenticated,
		NoAccountsFound, 
		AccountsFound, 
		TokenAccountsFoundAndNotAuthenticated
	}
}
