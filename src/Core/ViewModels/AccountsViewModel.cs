/*
 * View model for the saved-accounts list. It loads the accounts once at construction, and Init
 * turns an incoming page message into at most one AccountMessage. Account selection and removal
 * results go to the messenger as messages. Selecting an account first makes it current without
 * initialization, then asks the login service for a status. The account and login services are
 * inherited, while the messenger and settings are resolved from the global TinyIoC container in
 * the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public class AccountsViewModel : LoginViewModelBase
	{
		private IncomingPageMessage _pageMessage;
		private readonly IMessageService _messageService;
		private readonly IApplicationSettings _applicationSettings;

		public AccountsViewModel(IncomingPageMessage pageMessage = IncomingPageMessage.None)
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			_pageMessage = pageMessage;
			// Snapshot of GetAll taken at construction, sorted by user name; RemoveAccount removes
			// entries from it.
			Accounts = new ObservableCollection<JalvaLixAccount>(_accountService.GetAll());
		}

		public ObservableCollection<JalvaLixAccount> Accounts { get; private set; }

		public void Init()
		{
			// None, or any value not listed here, publishes nothing.
			switch (_pageMessage)
			{
				case IncomingPageMessage.AppsAndDevicesTokenExpiredException:
					_messageService.Publish(new AccountMessage(this, Strings.AccountLinkExpired));
					break;
				case IncomingPageMessage.AppsAndDevicesException:
					_messageService.Publish(new AccountMessage(this, Strings.AddDeviceError));
					break;
				case IncomingPageMessage.TokenFailedToAuthenticate:
					_messageService.Publish(new AccountMessage(this, Strings.AccountLinkRemoved));
					break;
				case IncomingPageMessage.LoginFailed:
					_messageService.Publish(new AccountMessage(this, Strings.LoginError));
					break;
			}

			// Reset so a second Init call publishes nothing.
			_pageMessage = IncomingPageMessage.None;
		}

		public async Task AccountSelected(JalvaLixAccount account)
		{
			// Passing false skips app initialization here; what happens next depends only on the
			// selection status.
			await _accountService.Set(account.UserId, false);

			var result = await _loginService.GetAccountSelectionStatus();

			// Authorized and Unauthorized publish the same message type with the host name,
			// leaving subscribers to act on the status. Other statuses publish a text message, and
			// unlisted values publish nothing.
			switch (result)
			{
				case AccountSelectionStatus.Authorized:
					_messageService.Publish(new AccountSelectionMessage(this, result, account.Organization.HostName));
					break;
				case AccountSelectionStatus.Unauthorized:
					_messageService.Publish(new AccountSelectionMessage(this, result, account.Organization.HostName));
					break;
				case AccountSelectionStatus.UnauthorizedToken:
					_messageService.Publish(new AccountMessage(this, Strings.AccountLinkRemoved));
					break;
				case AccountSelectionStatus.Error:
					_messageService.Publish(new AccountMessage(this, Strings.LoginError));
					break;
			}
		}

		public void ClearCurrentAccount()
		{
			_accountService.Clear();
		}

		public string GetRemoveAccountMessageText(JalvaLixAccount account)
		{
			// Token accounts get a text formatted with the web app name; every other authorization
			// type gets the fixed basic-account text.
			return account.AuthorizationType == AuthorizationType.Token
				? string.Format(Strings.TokenAccountRemoveMessageMask, _applicationSettings.WebAppName)
				: Strings.BasicAccountRemoveMessage;
		}

		public async Task RemoveAccount(long userId)
		{
			// Tracked before the lookup, so the event is sent even when no account matches.
			TrackingHelper.Track(TrackingEvents.DeleteAccount);
			// Searches the displayed list, not the provider; an id that is not listed leads to no
			// deletion and no message.
			var account = Accounts.SingleOrDefault(a => a.UserId == userId);
			if (account != null)
			{
				var deleteAccountStatus = await _accountService.Delete(account.UserId);
				// The entry leaves the list whatever Delete returned, including the failed-token
				// and failed-storage statuses.
				Accounts.Remove(account);
	
				// Succeeded publishes nothing; each failure status maps to its own message text.
				switch (deleteAccountStatus)
				{
					case DeleteAccountStatus.Succeeded:
						break;
					case DeleteAccountStatus.Failed:
						_messageService.Publish(new AccountMessage(this, Strings.DeleteUserFailedMessage));
						break;
					case DeleteAccountStatus.TokenFailed:
						_messageService.Publish(new AccountMessage(this, Strings.RemoveUserDeviceTokenErrorMessage));
						break;
					case DeleteAccountStatus.ExternalStorageFailed:
						_messageService.Publish(new AccountMessage(this, Strings.ExternalStorageNotAvailableMessage));
						break;
				}
			}
		}
	}
}
