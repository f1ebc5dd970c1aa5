/*
 * Shared base for login view models that resolves its services from the TinyIoC container and
 * picks the first page once a user is signed in. A board deep link takes priority; otherwise the
 * user's preferred page decides, reopening the last board when it is usable.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Models;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public abstract class LoginViewModelBase : ObservableBase
	{
		protected readonly ILoginService _loginService;
		protected readonly IAccountService _accountService;
		protected readonly INavigationService _navigationService;
		protected readonly ISettingsService _settingsService;
		protected readonly IAppsAndDevicesService _appsAndDevicesService;
		protected readonly IBoardService _boardService;
		protected readonly IReachabilityManager _reachabilityManager;
		protected readonly ILog _log;

		#region Base Init

		/// <summary>
		/// Every dependency is resolved from the current TinyIoC container, so these services must
		/// be registered before any derived view model is built; the constructor also asks the
		/// notification service for registration.
		/// </summary>
		protected LoginViewModelBase ()
		{
			_accountService = TinyIoCContainer.Current.Resolve<IAccountService> ();
			_loginService = TinyIoCContainer.Current.Resolve<ILoginService> ();
			_appsAndDevicesService = TinyIoCContainer.Current.Resolve<IAppsAndDevicesService> ();
			_navigationService = TinyIoCContainer.Current.Resolve<INavigationService> ();
			_settingsService = TinyIoCContainer.Current.Resolve<ISettingsService> ();
			_boardService = TinyIoCContainer.Current.Resolve<IBoardService> ();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager> ();
			_log = LogManager.GetLogger (GetType ());

			TinyIoCContainer.Current.Resolve<INotificationService> ().NeedsRegistration ();
		}

		#endregion

		#region Init

		public async Task<StartPageResult> GetStartPage ()
		{
			// Both the user context and its user must be set, because the user's Id keys the
			// settings and preferred page used below.
			Throw.IfAnyNull (() => JalvaLixApp.UserContext, () => JalvaLixApp.UserContext.User);

			// WAS COMING IN VIA DEEP LINK
			if (JalvaLixApp.HasDeepLink && JalvaLixApp.DeepLink is BoardDeepLink) {
				var deepLink = JalvaLixApp.DeepLink as BoardDeepLink;

				// Go To Board
				JalvaLixApp.UserContext.LastBoardId = deepLink.BoardId;

				_settingsService.SaveLastBoardSelectedUserSetting (deepLink.BoardId, JalvaLixApp.UserContext.User.Id);

				var destination = Enums.Destination.BoardViaDeeplink;

				// A card deep link opens card details instead of the board.
				if (JalvaLixApp.DeepLink is CardDeepLink) {
					destination = Enums.Destination.CardDetailsViaDeeplink;
				}

				return new StartPageResult () {	Destination = destination };
			}

			// CARD VIEW OR BOARD VIEW
			var preferredPage = _navigationService.GetPreferredPage (JalvaLixApp.UserContext.User.Id);

			if (preferredPage == NavigationItem.MyBoards) {
				// BOARD VIEW
				var userSetting = _settingsService.GetUserSetting (JalvaLixApp.UserContext.User.Id);

				// Zero means no board was saved, so the plain MyBoards page is shown.
				if (userSetting.LastBoardSelected != 0) // Do you have valid cached board?
				{ 
					var connected = _reachabilityManager.HasConnection;

					// When online, access is assumed without a call. When offline, the saved board
					// is reopened only if the board service reports it has cards; otherwise
					// MyBoards opens without a board id.
					var hasAccess = connected || await _boardService.HasCards (userSetting.LastBoardSelected, JalvaLixApp.UserContext.ToActionContext ());

					if (hasAccess) {
						// Directly navigate to Board
						return new StartPageResult () { 
							Destination = Enums.Destination.MyBoards,
							LastBoardSelectedId = userSetting.LastBoardSelected
						};
					}
				}

				return new StartPageResult () { Destination = Enums.Destination.MyBoards };
			} else {
				// CARD VIEW
				return new StartPageResult () { Destination = Enums.Destination.MyCards };
			}
		}
		#endregion
	}
}
