/*
 * Authenticated, unauthenticated, or unauthenticated for a token.
 */
namespace JalvaLix.Core.Enums
{
	public enum AuthenticationStatus
	{
		Authenticated, 
		Unauthenticated,
		UnathenticatedToken
	}
}
