/*
 * Pairs a notification registration DTO with whether the registration API call succeeded.
 */
namespace JalvaLix.Core.API.DTO
{
	public class NotificationRegistrationResult
	{
		public NotificationRegistrationResult ()
		{
		}

		public NotificationRegistrationDto ResponseDto { get; set; }

        public bool Success { get; set; }
	}
}
