namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// The preferred page is the one the user last chose; NotSet (no choice yet) opens My Cards.
	/// </summary>
	public class NavigationService : INavigationService
	{
		readonly ISettingsService _settingsService;

		public NavigationService (ISettingsService settingsService)
		{
			_settingsService = settingsService;
		}

		public NavigationItem GetPreferredPage (long userId)
		{
			return _settingsService.GetUserSetting (userId).PreferredPage;
		}
	}
}
