using System.Collections.Generic;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.IoC;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// Drawer entries; the declaration order is the order in the menu.
	/// </summary>
	public enum MenuItem
	{
		BoardView,
		MyCards,
		Accounts,
		Support
	}

	/// <summary>
	/// The drawer menu: one entry per MenuItem, at the index of its value, each with a unique title.
	/// </summary>
	public class NavigationMenuViewModel
	{
		readonly UserContext _userContext;

		public NavigationMenuViewModel (UserContext userContext)
		{
			_userContext = userContext;
			var applicationSettings = IoCUtilityService.Get<IApplicationSettings> ();

			MenuItemViewModels = new List<MenuItemViewModel> {
				new MenuItemViewModel { Title = Strings.MyBoardsFeatureName, IsAvailable = true },
				new MenuItemViewModel { Title = applicationSettings.MyCardsFeatureName, IsAvailable = true },
				new MenuItemViewModel { Title = Strings.AccountsTitle, IsAvailable = true },
				new MenuItemViewModel { Title = Strings.ContactSupportText, IsAvailable = true }
			};
			VersionString = string.Format ("Version {0}", IoCUtilityService.Get<ISystemInfoProvider> ().GetApplicationVersion ());
		}

		public List<MenuItemViewModel> MenuItemViewModels { get; private set; }

		public string VersionString { get; private set; }

		public int IndexOf (MenuItem menuItem)
		{
			return (int)menuItem;
		}

		public MenuItem ValueOf (string title)
		{
			return (MenuItem)MenuItemViewModels.FindIndex (m => m.Title == title);
		}

		/// <summary>
		/// Support opens a web page, so it needs a connection; the other entries work offline.
		/// </summary>
		public void UpdateWithConnectionStatus (bool hasConnection)
		{
			MenuItemViewModels [IndexOf (MenuItem.Support)].IsAvailable = hasConnection;
		}

		public void TappedMenuItem (MenuItem menuItem)
		{
			if (menuItem == MenuItem.MyCards)
				TrackingHelper.Track (TrackingEvents.MyCardsMenuItem, _userContext);
		}
	}
}
