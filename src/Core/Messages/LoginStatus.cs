/*
 * Login progress: none, in progress, authorized, not authorized or error.
 */
namespace JalvaLix.Core.Messages
{
	public enum LoginStatus
	{
		None, 
		InProgress, 
		Authorized, 
		NotAuthorized, 
		Error
	}
}
