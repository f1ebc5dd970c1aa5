using System;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// Settings kept for one user. LastBoardSelected 0 means none, and an empty InstallationId
	/// means none has been made yet.
	/// </summary>
	public class UserSettings
	{
		public UserSettings()
		{
		}

		public long LastBoardSelected { get; set; }

		public NavigationItem PreferredPage { get; set; }

		public NotificationPermission NotificationPermission { get; set; }

		public Guid InstallationId { get; set; }
	}
}
