/*
 * Stores, removes and reads back login accounts in a Xamarin.Auth AccountStore under a single
 * service id taken from the application settings. The store's user name field holds the numeric
 * user id as text. The properties hold the user name, the secret, the authorization type name and
 * the organization as JSON. GetAll parses these back and builds an avatar URL from the
 * organization's host name and domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Utility;
using ServiceStack;
using Xamarin.Auth;

namespace JalvaLix.UI.Application {
    /// <summary>
    /// Accounts in the Xamarin.Auth store, keyed by user id (one user name can belong to several
    /// organizations). User name, secret, authorization type and organization are properties.
    /// </summary>
    public class AccountProvider : IAccountProvider {
        const string UserNameKey = "UserName";
        const string SecretKey = "Secret";
        const string AuthorizationTypeKey = "AuthorizationType";
        const string OrganizationKey = "Organization";

        readonly AccountStore _accountStore;
        readonly string _serviceId;

        public AccountProvider(AccountStore accountStore, IApplicationSettings applicationSettings)
        {
            _accountStore = accountStore;
            _serviceId = applicationSettings.AccountStoreServiceId;
        }

        public void Save(long userId, string userName, string secret, AuthorizationType authorizationType, OrganizationLink organization)
        {
            var properties = new Dictionary<string, string> {
                { UserNameKey, userName },
                { SecretKey, secret },
                { AuthorizationTypeKey, authorizationType.ToString() },
                { OrganizationKey, organization.ToJsonOrEmptyString() }
            };
            _accountStore.Save(new Account(userId.ToString(), properties), _serviceId);
        }

        /// <summary>
        /// False when no account has this user id.
        /// </summary>
        public bool Delete(long userId)
        {
            // Matches on the stored id text: user 42 is saved under "42" and found again by
            // comparing against "42". Only the first match is deleted.
            var account = _accountStore.FindAccountsForService(_serviceId).FirstOrDefault(a => a.Username == userId.ToString());
            if (account == null)
                return false;

            _accountStore.Delete(account, _serviceId);
            return true;
        }

        public IEnumerable<JalvaLixAccount> GetAll()
        {
            return _accountStore.FindAccountsForService(_serviceId).Select(a => {
                // Each stored account needs a numeric name and all four properties; a non-numeric
                // name or a missing key throws and fails the whole call.
                var userId = long.Parse(a.Username);
                var organization = a.Properties[OrganizationKey].FromJson<OrganizationLink>();
                return new JalvaLixAccount(userId, a.Properties[UserNameKey], a.Properties[SecretKey],
                    (AuthorizationType)Enum.Parse(typeof(AuthorizationType), a.Properties[AuthorizationTypeKey]),
                    organization, userId.AsAvatarUrl(organization.HostName, organization.Domain));
            }).ToList();
        }
    }
}
