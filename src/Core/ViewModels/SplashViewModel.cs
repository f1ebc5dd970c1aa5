using System;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// Startup routing: turns the account status into the screen the splash opens next.
	/// </summary>
	public class SplashViewModel : LoginViewModelBase
	{
		/// <summary>
		/// Registers the device from the add-device deep link; a failure gives the message the
		/// account list shows.
		/// </summary>
		public async Task<AddDeviceResult> ProcessAddDeviceDeeplink ()
		{
			try {
				await _appsAndDevicesService.AddDevice (JalvaLixApp.DeepLink as AddDeviceDeepLink);
				return new AddDeviceResult { Success = true };
			} catch (AppsAndDevicesTokenExpiredException ex) {
				_log.Debug (ex);
				return new AddDeviceResult { Message = IncomingPageMessage.AppsAndDevicesTokenExpiredException };
			} catch (Exception ex) {
				_log.Error (ex);
				return new AddDeviceResult { Message = IncomingPageMessage.AppsAndDevicesException };
			}
		}

		/// <summary>
		/// Destination None means the account is signed in and the start page comes next.
		/// </summary>
		public async Task<LoginRouteResult> ProcessLogin ()
		{
			var status = await _loginService.GetAccountStatus (JalvaLixApp.DeepLink is OverrideEnvironmentDeepLink ? null : JalvaLixApp.DeepLink as OrganizationDeepLink);

			switch (status.AccountStatus) {
			case AccountStatus.HasCurrentAccount:
				await _accountService.InitializeJalvaLixApp (!JalvaLixApp.IsInitialized ());
				return new LoginRouteResult { Destination = Destination.None };
			case AccountStatus.AccountSelectionRequired:
				return new LoginRouteResult { Destination = Destination.Accounts };
			case AccountStatus.AccountSelectionRequiredForFailedToken:
				return new LoginRouteResult { Destination = Destination.Accounts, Message = IncomingPageMessage.TokenFailedToAuthenticate };
			case AccountStatus.LoginRequired:
				return new LoginRouteResult { Destination = _accountService.Any () ? Destination.LoginViaAccounts : Destination.Login, Hostname = status.Hostname };
			case AccountStatus.HostnameRequired:
				return new LoginRouteResult { Destination = _accountService.Any () ? Destination.HostnameViaAccounts : Destination.Hostname };
			default:
				return new LoginRouteResult { Destination = Destination.Accounts, Message = IncomingPageMessage.LoginFailed };
			}
		}
	}

	public class AddDeviceResult
	{
		public bool Success { get; set; }
		public IncomingPageMessage Message { get; set; }
	}

	public class LoginRouteResult
	{
		public Destination Destination { get; set; }
		public IncomingPageMessage Message { get; set; }
		public string Hostname { get; set; }
	}
}
