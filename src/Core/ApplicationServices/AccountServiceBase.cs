/*
 * Manages saved accounts through an account provider and sets up the app's global account and user
 * state. Deletion runs three steps in order: revoke the device token through the API, clear local
 * settings, then remove the account from the provider. Subclasses supply Set, Clear and
 * GetCurrent, which define the current account, and InitializeJalvaLixApp(bool) and BypassLogin
 * depend on them. With a connection, initialization fetches the user from the server; offline it
 * reads the user from the user service and throws if none comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Models;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	public abstract class AccountServiceBase : IAccountService
	{
		protected readonly IApplicationSettings _applicationSettings;
		protected readonly IUserService _userService;
		protected readonly IBoardsLiteService _boardsLiteService;
		protected readonly IAccountProvider _accountProvider;
		protected readonly IJalvaLixApi _jalvaLixApi;
		protected readonly ILocalStorageService _localStorageService;
		protected readonly IReachabilityManager _reachabilityManager;
		private readonly ISettingsService _settingsService;

		protected static readonly ILog _log = LogManager.GetLogger(typeof(AccountServiceBase));

		public abstract Task Set(long userId, bool shouldInitializeJalvaLixApp, OrganizationLink organization = null);
		public abstract void Clear();
		public abstract JalvaLixAccount GetCurrent();

		protected AccountServiceBase(
			IUserService userService,
			IBoardsLiteService boardsLiteService,
			IApplicationSettings applicationSettings,
			IAccountProvider accountProvider,
			IJalvaLixApi jalvaLixApi,
			ILocalStorageService localStorageService,
			IReachabilityManager reachabilityManager,
			ISettingsService settingsService
		)
		{
			_reachabilityManager = reachabilityManager;
			_jalvaLixApi = jalvaLixApi;
			_accountProvider = accountProvider;
			_applicationSettings = applicationSettings;
			_userService = userService;
			_boardsLiteService = boardsLiteService;
			_localStorageService = localStorageService;
			_settingsService = settingsService;
		}

		public void Store(long userId, string userName, string secret, AuthorizationType authorizationType,
			OrganizationLink organization)
		{
			_accountProvider.Save(userId, userName, secret, authorizationType, organization);
		}

		/// <summary>
		/// The steps stop at the first failure, and each step has its own status: any token
		/// exception gives TokenFailed, a false from settings deletion gives ExternalStorageFailed,
		/// and provider deletion decides Succeeded or Failed. An unknown userId returns Failed and
		/// touches nothing. SingleOrDefault throws if two stored accounts share the id.
		/// </summary>
		public virtual async Task<DeleteAccountStatus> Delete(long userId)
		{
			var currentAccount = _accountProvider.GetAll().SingleOrDefault(i => i.UserId == userId);
			if (currentAccount != null)
			{
				try
				{
					await RemoveDeviceToken(currentAccount);
				}
				catch (Exception e)
				{
					_log.Error(string.Format("{0} : {1}", currentAccount.Description, e.Message));
					return DeleteAccountStatus.TokenFailed;
				}
				if (!_localStorageService.DeleteSettings(currentAccount.UserId))
				{
					_log.Error(currentAccount.Description);
					return DeleteAccountStatus.ExternalStorageFailed;
				}
				if (_accountProvider.Delete(userId))
				{
					return DeleteAccountStatus.Succeeded;
				}

				return DeleteAccountStatus.Failed;
			}
			return DeleteAccountStatus.Failed;
		}

		/// <summary>
		/// Sorted by user name with the default string comparer; Any and GetOrganizations both read
		/// this list.
		/// </summary>
		public IEnumerable<JalvaLixAccount> GetAll()
		{
			return _accountProvider.GetAll().OrderBy(a => a.UserName);
		}

		public async Task InitializeJalvaLixApp(JalvaLixAccount account)
		{
			Throw.IfNull(() => account);

			// This runs before the user lookup, so it has already taken effect when either lookup
			// throws ItemNotFoundException.
			JalvaLixApp.InitializeJalvaLixAccount(account);

			if (_reachabilityManager.HasConnection)
			{
				// Online path: fetches the user from the server, then loads boards for view
				// access. The returned board list is not used here, so only the call's effect
				// matters.
				var user = await _userService.Fetch(new ActionContext(new UserContext(account)));

				if (user == null)
				{
					throw new ItemNotFoundException(StringUtility.FormatSafely("User with id {0} could not be fetched.", account.UserId));
				}

				JalvaLixApp.InitializeUser(user);
				await _boardsLiteService.GetAll(BoardAction.View, new ActionContext(JalvaLixApp.UserContext));
			}
			else
			{
				// Offline path: reads the user by id from the user service and loads no boards.
				var user = await _userService.Get(account.UserId);

				if (user == null)
				{
					throw new ItemNotFoundException(StringUtility.FormatSafely("User with id {0} could not be found.", account.UserId));
				}

				JalvaLixApp.InitializeUser(user);
			}
			// Reached on both paths and only after InitializeUser, so tracking gets the
			// initialized user context.
			TrackingHelper.Identify(JalvaLixApp.UserContext);
		}

		/// <summary>
		/// Returns without doing anything when ifNeeded is false or there is no current account.
		/// </summary>
		public async Task InitializeJalvaLixApp(bool ifNeeded)
		{
			if (ifNeeded)
			{
				var account = GetCurrent();
				if (account != null)
				{
					await InitializeJalvaLixApp(account);
				}
			}
		}

		/// <summary>
		/// Matches user names case-insensitively under the current culture, so one user name can
		/// yield several organizations. ToList materializes the result.
		/// </summary>
		public IEnumerable<OrganizationLink> GetOrganizations(string userName)
		{
			return GetAll()
				.Where(a => string.Equals(a.UserName, userName, StringComparison.CurrentCultureIgnoreCase))
				.Select(a => a.Organization)
				.OrderBy(o => o.Title)
				.ToList();
		}

		public bool Any()
		{
			return GetAll().Any();
		}

		/// <summary>
		/// Saves the bypass credentials as an account, makes it current through the subclass's Set
		/// with initialization requested, then registers the current account again. A missing
		/// account is only logged, not thrown.
		/// </summary>
		public async Task BypassLogin(LoginBypass loginBypass)
		{
			_log.Debug("Setting CurrentUser from Bypass Login");
			Store(loginBypass.UserId, loginBypass.Username, loginBypass.Secret, loginBypass.AuthorizationType, loginBypass.ToOrganizationLink());
			await Set(loginBypass.UserId, true);
			var account = GetCurrent();
			if (account != null)
			{
				_log.Debug("Account Found for Bypass Login");
				JalvaLixApp.InitializeJalvaLixAccount(account);
				_log.Debug("Initialized JalvaLix Account for Bypass Login");
			}
			else
			{
				_log.Error("Account not found for Bypass Login");
			}
		}

		/// <summary>
		/// Builds token authorization from the stored secret, the user name, the organization's
		/// host name and domain, and the configured protocol, then passes it to DeleteUserDevice.
		/// Exceptions propagate, and Delete maps them to TokenFailed.
		/// </summary>
		protected async Task RemoveDeviceToken(JalvaLixAccount account)
		{
			var accountAuthorizationData = new TokenAccountAuthorization
				{
					Token = account.Secret,
					Username = account.UserName,
					Hostname = account.Organization.HostName,
					Domain = account.Organization.Domain,
					Protocol = _applicationSettings.Protocol
				};
			await _jalvaLixApi.DeleteUserDevice(accountAuthorizationData);
		}
	}
}
