namespace JalvaLix.Core.API.DTO
{
	/// <summary>
	/// RegisterWithJalvaLix sets id to the installation id when it returns this request after a
	/// failure.
	/// </summary>
	public class NotificationRegistrationDto
	{
		public NotificationRegistrationDto ()
		{
		}

		public string id { get; set; }

        public string platform { get; set; }

		public string channel { get; set; }
	}
}
