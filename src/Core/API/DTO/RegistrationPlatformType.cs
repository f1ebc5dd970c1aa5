/*
 * Platform name strings for push notification registration: APNS and GCM.
 */
namespace JalvaLix.Core.API.DTO
{
	public static class RegistrationPlatformType
	{
		public static readonly string APNS = "apns";
		public static readonly string GCM = "gcm";
	}
}
