/*
 * Registers this device with the server using a token from an add-device deep link, then makes the
 * resulting user the current account. AddDevice builds the token authorization and a device
 * description, clears app and account state, and calls RegisterUserDevice. It then either updates
 * a stored account that has the returned user id or logs in to find exactly one organization.
 * After that it stores and sets the account and records a tracking event. An unauthorized API
 * response becomes AppsAndDevicesTokenExpiredException, and other API errors are rethrown
 * unchanged.
 */
namespace JalvaLix.Core.ApplicationServices
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using API;
	using Domain;
	using JalvaLix.Core.Exceptions;
	using Tracking;
	using Utility;

	public class AppsAndDevicesService : IAppsAndDevicesService
	{
		private readonly IJalvaLixApi _jalvaLixApi;
		private readonly IAccountService _accountService;
		private readonly IApplicationSettings _applicationSettings;
		private readonly ISystemInfoProvider _systemInfoProvider;
		private readonly ILoginService _loginService;

		public AppsAndDevicesService(IJalvaLixApi jalvaLixApi, IAccountService accountService, IApplicationSettings applicationSettings, ISystemInfoProvider systemInfoProvider, ILoginService loginService)
		{
			_loginService = loginService;
			_systemInfoProvider = systemInfoProvider;
			_applicationSettings = applicationSettings;
			_accountService = accountService;
			_jalvaLixApi = jalvaLixApi;
		}

		public async Task AddDevice(AddDeviceDeepLink addDeviceDeepLink)
		{
			// Organization must be present because it becomes the Hostname of the authorization;
			// Domain and Token are not checked here.
			Throw.IfAnyNull(() => addDeviceDeepLink, () => addDeviceDeepLink.Organization);

			var data = new TokenAccountAuthorization
			{
				Hostname = addDeviceDeepLink.Organization,
				Domain = addDeviceDeepLink.Domain,
				Protocol = _applicationSettings.Protocol,
				Token = addDeviceDeepLink.Token
			};
			var systemInfo = _systemInfoProvider.SystemInfo;
			var requestData = new UserDevice(systemInfo.Name, _applicationSettings.AppName, systemInfo.Device, systemInfo.OS);

			try
			{
				// State is cleared before the API call, so it stays cleared even when registration
				// then fails.
				JalvaLixApp.Clear();
				_accountService.Clear();

				var registerDeviceResponse = await _jalvaLixApi.RegisterUserDevice(data, requestData);
				// Matching is by the user id the server returned; when no stored account has that
				// id, the else branch logs in from scratch.
				var account = _accountService.GetAll().FirstOrDefault(u => u.UserId == registerDeviceResponse.UserData.Id);
				OrganizationLink organization;
				if (account != null)
				{
					// A known account keeps its organization and only gets the new token and Token
					// authorization type.
					account.Secret = registerDeviceResponse.FinalToken;
					account.AuthorizationType = Enums.AuthorizationType.Token;
					organization = account.Organization;
				}
				else //Setup new user
				{
					var orgs = await _loginService.Login(addDeviceDeepLink.Organization, registerDeviceResponse.UserData.EmailAddress, registerDeviceResponse.FinalToken, Enums.AuthorizationType.Token, addDeviceDeepLink.Domain);
					// Login has to yield exactly one organization: none and several both end in an
					// ApplicationException, which the catch below does not handle.
					if (EnumerableUtility.IsNullOrEmpty(orgs))
					{
						throw new ApplicationException("No organizations found for the provided token.");
					}
					else if (orgs.Count > 1)
					{
						throw new ApplicationException("Multiple organizations found for the provided token.");
					}
					organization = orgs.First();
				}
				// Store runs in both branches; reading UserId.Value throws if the organization has
				// no user id.
				_accountService.Store(organization.UserId.Value, registerDeviceResponse.UserData.EmailAddress, registerDeviceResponse.FinalToken, Enums.AuthorizationType.Token, organization);
				await _accountService.Set(organization.UserId.Value, true, organization);
				TrackingHelper.Track(TrackingEvents.SuccessfulTokenLogin, JalvaLixApp.UserContext);
			}
			catch (JalvaLixAPIException tokenNeededException)
			{
				// Only UnauthorizedAccess is translated; any other code is rethrown by the plain
				// throw, keeping its stack trace.
				if (tokenNeededException.ResponseCode == ResponseCode.UnauthorizedAccess)
				{
					throw new AppsAndDevicesTokenExpiredException(tokenNeededException);
				}
				throw;
			}
		}
	}
}
