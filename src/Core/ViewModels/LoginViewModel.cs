/*
 * Holds the email and password a user types for one hostname and runs the log-in flow for it. The
 * hostname comes from the stored current account when there is one, otherwise from the constructor
 * argument. Login asks the login service for the organization links the credentials can reach and
 * picks the one whose host name matches Hostname. It stores those credentials as the current
 * account and reports each outcome as a LoginMessage through the message service. Status follows
 * the status of the last published message, and LoginButtonEnabled is re-announced whenever either
 * credential changes so bound views refresh it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using JalvaLix.Core.API;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Utility;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.IoC;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ViewModels
{
    /// <summary>
    /// Surfaces Log In functionality/data.
    /// </summary>
    public class LoginViewModel : LoginViewModelBase
    {
        private string _emailAddress;
        private string _password;
        /// <summary>
        /// Resolved in the constructor and read by OrganizationsUrlText and SupportUrl.
        /// </summary>
        private IApplicationSettings _applicationSettings;
        private readonly IMessageService _messageService;

        /// <summary>
        /// Creates LoginViewModel instance.
        /// </summary>
        /// <param name="hostname">Hostname to log into.</param>
        public LoginViewModel(string hostname = null)
        {
            // A stored account takes priority: its email is prefilled, Status starts as
            // NotAuthorized, and its organization's hostname replaces any hostname argument.
            var currentAccount = _accountService.GetCurrent();
            if (currentAccount != null)
            {
                EmailAddress = currentAccount.UserName;
                Status = LoginStatus.NotAuthorized;
                Hostname = currentAccount.Organization.HostName;
            }
            else
            {
                Hostname = hostname;
            }

            // With no stored account the caller must pass a hostname; a null or empty one throws
            // here.
            Throw.IfNullOrEmpty(() => Hostname);
            // These services are resolved only after Hostname is chosen; properties that use them
            // are not meant to be read until construction finishes.
            _applicationSettings = IoCUtilityService.Get<IApplicationSettings>();
            _messageService = IoCUtilityService.Get<IMessageService>();
        }

        /// <summary>
        /// Gets hostname.
        /// </summary>
        public string Hostname { get; private set; }

        /// <summary>
        /// Gets organization Url label text.
        /// </summary>
        public string OrganizationsUrlLabelText { get { return Strings.OrganizationsUrl; } }

        /// <summary>
        /// Gets organization Url text.
        /// </summary>
        public string OrganizationsUrlText { get { return Hostname + "." + _applicationSettings.Domain; } }

        /// <summary>
        /// Gets email address label text.
        /// </summary>
        public string EmailAddressLabelText { get { return Strings.EmailAddress; } }

        /// <summary>
        /// Gets/sets email address.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return _emailAddress;

            }
            set
            {
                // Only a changed value re-raises LoginButtonEnabled, since that property is
                // computed from both credentials.
                if (SetField(ref _emailAddress, value))
                {
                    OnPropertyChanged("LoginButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Gets password label text.
        /// </summary>
        public string PasswordLabelText { get { return Strings.Password; } }

        /// <summary>
        /// Gets/sets password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (SetField(ref _password, value))
                {
                    OnPropertyChanged("LoginButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Gets login button text.
        /// </summary>
        public string LoginButtonText { get { return Strings.LogIn; } }

        /// <summary>
        /// Determines whether or not the login button is enabled.
        /// </summary>
        public bool LoginButtonEnabled { get { return !string.IsNullOrWhiteSpace(EmailAddress) && !string.IsNullOrWhiteSpace(Password); } }

        /// <summary>
        /// Gets contact support text.
        /// </summary>
        public string ContactSupportText { get { return Strings.ContactSupportText; } }

        /// <summary>
        /// Gets log in status.
        /// </summary>
        public LoginStatus Status { get; private set; }

        /// <summary>
        /// Gets support URL for JalvaLix.
        /// </summary>
        public string SupportUrl { get { return _applicationSettings.SupportUrl; } }

        /// <summary>
        /// Gets a generic unauthorized login message.
        /// </summary>
        public string UnauthorizedMessage { get { return Strings.LoginUnauthorized.FormatSafely(UnauthorizedMessageHighlightedText); } }

        /// <summary>
        /// Gets the text to highlight in the unauthorized login message.
        /// </summary>
        public string UnauthorizedMessageHighlightedText { get { return OrganizationsUrlText; } }

        /// <summary>
        /// Gets a generic error message.
        /// </summary>
        public string ErrorMessage { get { return Strings.LoginError; } }


        /// <summary>
        /// Submits login info.
        /// </summary>
        public async Task Login()
        {
            // InProgress is set directly without publishing a message; only final outcomes are
            // published.
            TrackingHelper.Track(TrackingEvents.Login);
            Status = LoginStatus.InProgress;

            List<OrganizationLink> organizations;
            try
            {
                // The app's current deep link is passed so an organization deep link can supply a
                // domain for the login call.
                organizations = await this.GetOrganizationLinks(JalvaLixApp.DeepLink);
            }
            catch (JalvaLixAPIException loginException)
            {
                if (loginException.ResponseCode == ResponseCode.UnauthorizedAccess)
                {
                    // An unauthorized response is treated as an unknown hostname for tracking, and
                    // the user sees NotAuthorized.
                    TrackingHelper.Track(TrackingEvents.EnteredUnknownHostname);
                    _log.Debug(loginException);
                    PublishLoginMessage(new LoginMessage(this, LoginStatus.NotAuthorized));
                }
                else if (loginException.ResponseCode == ResponseCode.NoData && !string.IsNullOrEmpty(loginException.Message))
                {
                    // NoData with a non-empty message also counts as NotAuthorized; NoData with an
                    // empty message falls through to Error.
                    _log.Debug(loginException);
                    PublishLoginMessage(new LoginMessage(this, LoginStatus.NotAuthorized));
                }
                else
                {
                    _log.Debug(loginException);
                    PublishLoginMessage(new LoginMessage(this, LoginStatus.Error));
                }
                // Returning here keeps the code below from reading organizations, which is
                // unassigned when the call throws.
                return;
            }
            catch(Exception unknownException)
            {
                // Failures that are not API exceptions are logged at error level and shown as a
                // generic Error.
                _log.Error(unknownException);
                PublishLoginMessage(new LoginMessage(this, LoginStatus.Error));
                return;
            }

            try
            {
                // A null or empty list means the credentials reach no organization, so the user
                // sees NotAuthorized.
                if (organizations == null || !organizations.Any())
                {
                    _log.Debug("No organization found for account {0}.", EmailAddress);
                    PublishLoginMessage(new LoginMessage(this, LoginStatus.NotAuthorized));
                }
                else
                {
                    // The match ignores case, so a Hostname of "Acme" selects a link whose
                    // HostName is "acme".
                    var organization = organizations.FirstOrDefault(organizationLink => string.Equals(organizationLink.HostName, Hostname, System.StringComparison.InvariantCultureIgnoreCase));
                    if (organization == null)
                    {
                        _log.Info("No account found that matches the organization: {0}.".FormatSafely(Hostname));
                        PublishLoginMessage(new LoginMessage(this, LoginStatus.NotAuthorized));
                    }
                    else
                    {
                        _log.Info("Organization found for account {0}.", EmailAddress);
                        // UserId is nullable; if it is null, Value throws and the catch below
                        // reports Error. The account is stored before Set makes it current.
                        _accountService.Store(organization.UserId.Value, EmailAddress, Password, AuthorizationType.Basic, organization);
                        await _accountService.Set(organization.UserId.Value, true);

                        TrackingHelper.Track(TrackingEvents.SuccessfulBasicLogin, JalvaLixApp.UserContext);
                        PublishLoginMessage(new LoginMessage(this, LoginStatus.Authorized));
                    }
                }
            }
            catch(Exception ex1)
            {
                // Failures while storing or switching the account are reported as Error even
                // though the login service answered.
                _log.Error(ex1, "There was an error while processing the returned Organization information.");
                PublishLoginMessage(new LoginMessage(this, LoginStatus.Error));
            }
        }


        /// <summary>
        /// Only an OrganizationDeepLink yields a domain; a null link or any other link type passes
        /// a null domain to the login service.
        /// </summary>
        private async Task<List<OrganizationLink>> GetOrganizationLinks(DeepLink deepLink)
        {
            _log.Debug("Calling login for list of organization links.");
            var organizationDeepLink = deepLink as OrganizationDeepLink;
            var domain = organizationDeepLink?.Domain;

            List<OrganizationLink> organizations = await _loginService.Login(Hostname, EmailAddress, Password, AuthorizationType.Basic, domain);
            _log.Debug("Login service returned {0} organizations.", organizations.Count);

            // ToList returns a new list, so the caller gets its own copy of the service's result.
            return organizations.ToList();
        }

        private void PublishLoginMessage(LoginMessage message)
        {
            // Status is updated before publishing so subscribers that read the view model see the
            // new status.
            Status = message.Status;
            _messageService.Publish(message);
        }
    }
}
