/*
 * Request body carrying the address a reminder email is sent to.
 */
namespace JalvaLix.Core.API.DTO
{
	public class EmailReminderDto
	{
		public EmailReminderDto ()
		{
		}

		public string emailAddress { get; set; }
	}
}
