/*
 * Account deletion outcome, with token and external storage failures kept apart.
 */
namespace JalvaLix.Core.Enums
{
	public enum DeleteAccountStatus
	{
		Succeeded, 
		Failed, 
		TokenFailed, 
		ExternalStorageFailed
	}
}
