/*
 * Sends an email to one address, returning a bool result asynchronously.
 */
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IEmailReminderService
	{
		Task<bool> SendEmail (string emailAddress);
	}
}
