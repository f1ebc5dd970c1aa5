/*
 * Decides whether the app can start with a signed-in account, and lists the organizations that a
 * set of credentials can reach. Login builds a basic or token authorization, checks its URL and
 * asks the API for organization links. The private Authenticate step picks an account, either from
 * a deep link or the current account. When a connection exists it re-verifies that account through
 * Login, and on success it initializes the app with it. GetAccountStatus and
 * GetAccountSelectionStatus turn that outcome, and any exception thrown, into status values for
 * the startup and account-selection flows.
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
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	public class LoginService : ILoginService
	{
		private static readonly ILog log = LogManager.GetLogger (typeof(LoginService));
		private readonly IApplicationSettings _applicationSettings;
		private readonly IAccountService _accountService;
		private readonly API.IJalvaLixApi _jalvaLixApi;
		private readonly IReachabilityManager _reachabilityManager;

		public LoginService (IApplicationSettings applicationSettings, IAccountService accountService, IReachabilityManager reachabilityManager, API.IJalvaLixApi jalvaLixApi)
		{
			_reachabilityManager = reachabilityManager;
			_applicationSettings = applicationSettings;
			_accountService = accountService;
			_jalvaLixApi = jalvaLixApi;
		}

		/// <summary>
		/// Logs the in and returns Organization Links for the account. 
		/// </summary>
		/// <returns>The in.</returns>
		/// <param name="hostname">Hostname.</param>
		/// <param name="email">Email.</param>
		/// <param name="secret">Secret.</param>
		/// <param name="authorizationType">Authorization type.</param>
		/// <param name="domain">Domain.</param>
		public async Task<List<OrganizationLink>> Login (string hostname, string email, string secret, AuthorizationType authorizationType = AuthorizationType.Basic, string domain = null)
		{
			AccountAuthorization auth;
			object auditPayload;

			// Both branches copy hostname, domain and protocol into the authorization, and only
			// the credential differs. Basic sends email as Username and secret as Password, while
			// Token sends secret as Token. An unrecognized type throws ApplicationException before
			// any request is made.
			switch (authorizationType) {
			case AuthorizationType.Basic:
				auth = new BasicAccountAuthorization {
					Username = email,
					Password = secret,
					Hostname = hostname,
					Authenticate = true,
					Domain = domain ?? _applicationSettings.Domain,
					Protocol = _applicationSettings.Protocol,
				};

				auditPayload = new {
					email
				};
				break;

			case AuthorizationType.Token:
				auth = new TokenAccountAuthorization {
					Token = secret,
					Hostname = hostname,
					Authenticate = true,
					Domain = domain ?? _applicationSettings.Domain,
					Protocol = _applicationSettings.Protocol,
				};

				auditPayload = new {
					email
				};
				break;

			default:
				throw new ApplicationException (StringUtility.FormatSafely ("AuthorizationType {0} is not supported.", authorizationType));
			}

			Uri url;

			// auth.Url is produced by the authorization object; a value that is not an absolute
			// URI is reported with ResponseCode.UnauthorizedAccess without calling the API.
			if (!Uri.TryCreate (auth.Url, UriKind.Absolute, out url)) {
				throw new JalvaLixAPIException (string.Format ("{0} is not a valid URL.", auth.Url), ResponseCode.UnauthorizedAccess);
			}

			var orgs = await _jalvaLixApi.GetOrganizations (auth, auditPayload);

			// Keeps only organizations whose password is verified and that carry a UserId, sorted
			// by Title. A null response yields an empty list, so Authenticate can call Any on the
			// result without a null check.
			return orgs != null ? orgs
				.Where (o => o.IsPasswordVerified && o.UserId.HasValue)
				.OrderBy (o => o.Title)
				.ToList () : new List<OrganizationLink> ();
		}

		/// <summary>
		/// Provides a DeepLink aware startup path.
		/// 
		/// LoginRequired - The DeepLink org does not match the Current Account. We need to login to the new org.
		/// HostnameRequired - There are no Accounts, so ask for a Hostname
		/// AccountSelectionRequired - There are non-DeepLinked Accounts, so initially ask the User to select an Account
		/// </summary>
		/// <returns>The account status.</returns>
		/// <param name="deepLink">Deep link.</param>
		public async Task<AccountStatusResult> GetAccountStatus (OrganizationDeepLink deepLink)
		{
			try {
				// Cancellation is caught first so it maps to LoginCancelled. Any other exception,
				// including the one thrown here for an unexpected status, reaches the general
				// catch and yields LoginFailed.
				switch (await Authenticate (deepLink)) {
				case AuthenticationStatus.Authenticated:
					return new AccountStatusResult (AccountStatus.HasCurrentAccount);

				case AuthenticationStatus.Unauthenticated:
				case AuthenticationStatus.UnathenticatedToken:
					return GetUnauthenticatedAccountStatusResult (deepLink);

				default:
					throw new Exception ("Invalid AuthenticationResult");
				}
			} catch (CancelApiRequestException ex) {
				log.Debug (ex);

				return new AccountStatusResult (AccountStatus.LoginCancelled);
			} catch(Exception ex) {
				// API exceptions are logged only at debug level and other exceptions as errors;
				// both end as LoginFailed.
				if (ex is JalvaLixAPIException) {
					log.Debug (ex);
				} else {
					log.Error (ex, "Exception occurred during the authentication check.");
				}

				return new AccountStatusResult (AccountStatus.LoginFailed); 
			}
		}

		/// <summary>
		/// Same flow as GetAccountStatus but without a deep link, so an already initialized app
		/// counts as Authorized at once. A failed token stays distinct as UnauthorizedToken, and
		/// exceptions become Canceled or Error.
		/// </summary>
		public async Task<AccountSelectionStatus> GetAccountSelectionStatus ()
		{
			try {
				var authenticationStatus = await Authenticate ();

				switch (authenticationStatus) {
				case AuthenticationStatus.Authenticated:
					return AccountSelectionStatus.Authorized;
				
				case AuthenticationStatus.Unauthenticated:
					return AccountSelectionStatus.Unauthorized;
				
				case AuthenticationStatus.UnathenticatedToken:
					return AccountSelectionStatus.UnauthorizedToken;
				
				default:
					throw new NotSupportedException (string.Format ("Authentication Result {0} not supported for Get Account Selection Status.", 
						authenticationStatus));
				}
			} catch (CancelApiRequestException ex) {
				log.Debug (ex);

				return AccountSelectionStatus.Canceled;
			} catch(Exception ex) {
				if (ex is JalvaLixAPIException) {
					log.Debug (ex);
				} else {
					log.Error (ex, "Exception occurred during the authentication check.");
				}

				return AccountSelectionStatus.Error; 
			}
		}

		AccountStatusResult GetUnauthenticatedAccountStatusResult (OrganizationDeepLink deepLink)
		{
			// Checks run in priority order: current account, then deep link, then any stored
			// account, then none. A current token account leads to account selection, while a
			// basic one leads to login on its host.
			var currentAccount = _accountService.GetCurrent ();
			
			// Current Account is set
			if (currentAccount != null) {
				return currentAccount.AuthorizationType == AuthorizationType.Token ? 
					new AccountStatusResult (AccountStatus.AccountSelectionRequiredForFailedToken, currentAccount.Organization.HostName) :
					new AccountStatusResult (AccountStatus.LoginRequired, currentAccount.Organization.HostName);
			}

			// Current Account is not set, but there is a Deeplink
			if (deepLink != null) {
				return new AccountStatusResult (AccountStatus.LoginRequired, deepLink.Organization);
			}

			// Current Account is NOT set, the Accounts List has accounts. Go to Account Selection.
			if (_accountService.Any ()) {
				return new AccountStatusResult (AccountStatus.AccountSelectionRequired);
			}

			// Current Account is NOT set, and the Account List is empty. Go to Login with no Host.
			return new AccountStatusResult (AccountStatus.HostnameRequired);
		}

		JalvaLixAccount GetDeepLinkAccount (string hostName)
		{
			// Case-insensitive hostname match that returns the first stored account, or null when
			// none matches.
			return _accountService.GetAll ().FirstOrDefault(a => string.Equals(a.Organization.HostName, hostName, StringComparison.OrdinalIgnoreCase));
		}

		bool AccountMatchesDeepLink (OrganizationDeepLink deepLink, JalvaLixAccount account) 
		{
			return account.Organization.IsSameHost (deepLink.Organization, deepLink.Domain);
		}

		async Task<AuthenticationStatus> Authenticate (OrganizationDeepLink deepLink = null)
		{
			// Returns at once when the app is already initialized and either no deep link is given
			// or the deep link points at the signed-in account's host. A deep link to another host
			// falls through to re-authentication.
			if (JalvaLixApp.IsInitialized () && (deepLink != null && AccountMatchesDeepLink (deepLink, JalvaLixApp.UserContext.JalvaLixAccount) || deepLink == null)) {
				return AuthenticationStatus.Authenticated;
			}

			JalvaLixAccount jalvaLixAccount;

			// Using DeepLink
			if (deepLink != null) {
				// A stored account for the deep-link host becomes current; otherwise the current
				// account is cleared and the method ends Unauthenticated.
				jalvaLixAccount = GetDeepLinkAccount (deepLink.Organization);

				if (jalvaLixAccount != null) {
					await _accountService.Set (jalvaLixAccount.UserId, false, jalvaLixAccount.Organization);
				} else {
					_accountService.Clear ();
				}
			} else {
				// Get the CurrentAccount
				jalvaLixAccount = _accountService.GetCurrent ();
			}

			if (jalvaLixAccount != null) {
				// Starts true so that, with no connection, the stored account is accepted without
				// a server check.
				var verified = true;

				if (_reachabilityManager.HasConnection) {
					try {
						var orgs = await Login (jalvaLixAccount.Organization.HostName, jalvaLixAccount.UserName, jalvaLixAccount.Secret, jalvaLixAccount.AuthorizationType, jalvaLixAccount.Organization.Domain);

						// Verified only if the server still lists an organization with the same
						// host as the stored account.
						verified = orgs.Any (o => o.IsSameHost (jalvaLixAccount.Organization));
					} catch (JalvaLixAPIException ex) {
						// NoData counts as a failed verification; other API errors propagate to
						// the catch blocks of the public callers.
						if (ex.ResponseCode == ResponseCode.NoData) {
							verified = false;
						} else {
							throw;
						}
					}
				}

				if (verified) {
					await _accountService.InitializeJalvaLixApp (jalvaLixAccount);

					return AuthenticationStatus.Authenticated;
				}

				// Basic accounts give Unauthenticated and any other type gives
				// UnathenticatedToken, which GetAccountSelectionStatus reports separately.
				return jalvaLixAccount.AuthorizationType == AuthorizationType.Basic ? AuthenticationStatus.Unauthenticated : AuthenticationStatus.UnathenticatedToken;
			}

			// Reached when no account was found, either no current account or no stored account
			// for the deep-link host.
			return AuthenticationStatus.Unauthenticated;
		}
	}
}
