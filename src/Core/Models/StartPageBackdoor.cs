/*
 * Associates a user id with the navigation item used as that user's start page.
 */
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Core.Models
{
	public class StartPageBackdoor
	{
		public StartPageBackdoor ()
		{
		}

		public long UserId { get; set; }

		public NavigationItem StartPage { get; set; }
	}
}
