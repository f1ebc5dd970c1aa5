/*
 * Plain data for an apps-and-devices reply: a user profile plus a final token, with parameterless
 * constructors and setters so the properties can be filled one at a time.
 */
namespace JalvaLix.Core.Domain
{
	public class AppsAndDevicesResponse
	{
		public AppsAndDevicesResponse() { }

		public AppsAndDevicesUser UserData { get; set; }

		public string FinalToken { get; set; }
	}

	public class AppsAndDevicesUser
	{
		public AppsAndDevicesUser() { }

		public string LastName { get; set; }

		public string FirstName { get; set; }

		public long Id { get; set; }

		public string DateFormat { get; set;}

		public string TimeZone { get; set; }

		public string EmailAddress { get; set; }
	}
}
