/*
 * Backs the organization entry screen: the typed hostname and reminder address drive computed
 * button and placeholder flags, and the action methods record tracking events. SendEmail calls the
 * reminder service, stores the result and publishes it. Setting Hostname or EmailAddress raises
 * change notifications for the computed properties that read them, so bound views refresh without
 * extra calls. Labels come from Strings, and the domain, help link flag and support URL come from
 * application settings resolved at construction.
 */
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.IoC;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// Organization entry and the reminder email. It travels between screens as JSON, so its state
	/// is in public settable properties and the parameterless constructor resolves the services.
	/// </summary>
	public class HostnameViewModel : ObservableBase
	{
		readonly IApplicationSettings _applicationSettings;
		readonly IEmailReminderService _emailReminderService;
		readonly IMessageService _messageService;

		string _hostname;
		string _emailAddress;

		public HostnameViewModel ()
		{
			// DomainText, ShouldShowHelpLink, SupportUrl and SendEmail read these fields, so they
			// are filled here before any of those can run.
			_applicationSettings = IoCUtilityService.Get<IApplicationSettings> ();
			_emailReminderService = IoCUtilityService.Get<IEmailReminderService> ();
			_messageService = IoCUtilityService.Get<IMessageService> ();
		}

		public string Hostname {
			get { return _hostname; }
			set {
				// SetField returns true only when the value changed; the two Hostname-based
				// properties are then announced too. For example, "   " disables Continue, but the
				// placeholder stays hidden because IsNullOrEmpty still sees text.
				if (SetField (ref _hostname, value)) {
					OnPropertyChanged ("ButtonEnabled");
					OnPropertyChanged ("HostnamePlaceholderIsVisible");
				}
			}
		}

		public string EmailAddress {
			get { return _emailAddress; }
			set {
				// SendEmailButtonEnabled is the only computed property that reads the address, so
				// it is the one extra notification.
				if (SetField (ref _emailAddress, value))
					OnPropertyChanged (nameof (SendEmailButtonEnabled));
			}
		}

		/// <summary>
		/// Set when the reminder was sent; the organization screen then shows the notice.
		/// </summary>
		public bool EmailReminderSuccess { get; set; }

		public string OrganizationLabelText { get { return Strings.OrganizationsUrl; } }

		public string HostnamePlaceholderText { get { return Strings.Organization; } }

		public bool HostnamePlaceholderIsVisible { get { return string.IsNullOrEmpty (Hostname); } }

		/// <summary>
		/// Prefixes a dot so the domain reads as a suffix after the typed hostname; a Domain of
		/// "a.b" gives ".a.b".
		/// </summary>
		public string DomainText { get { return "." + _applicationSettings.Domain; } }

		public string ButtonText { get { return Strings.Continue; } }

		public bool ButtonEnabled { get { return !string.IsNullOrWhiteSpace (Hostname); } }

		public string HelpText { get { return Strings.ForgotOganizationsUrl; } }

		public string HelpLinkText { get { return Strings.SendReminderEmail; } }

		public bool ShouldShowHelpLink { get { return _applicationSettings.ShowEmailReminderLink; } }

		public string EmailAddressLabelText { get { return Strings.EmailAddress; } }

		public string SendEmailButtonText { get { return Strings.SendEmailButtonText; } }

		public bool SendEmailButtonEnabled { get { return !string.IsNullOrWhiteSpace (EmailAddress); } }

		public string SendEmailErrorText { get { return Strings.SendEmailErrorText; } }

		public string SendEmailHelpText { get { return Strings.SendEmailHelpText; } }

		/// <summary>
		/// "{0}" stands for the email address.
		/// </summary>
		public string SendEmailSuccessText { get { return Strings.SendEmailSuccessText; } }

		public string ContactSupportText { get { return Strings.ContactSupportText; } }

		public string SupportUrl { get { return _applicationSettings.SupportUrl; } }

		public void TappedContinue ()
		{
			TrackingHelper.Track (TrackingEvents.HostnameContinueTapped);
		}

		public void TappedSendReminderEmailHelpLink ()
		{
			TrackingHelper.Track (TrackingEvents.SendReminderEmailHelpLinkTapped);
		}

		/// <summary>
		/// The outcome is published as a SendReminderEmailMessage.
		/// </summary>
		public async Task SendEmail ()
		{
			TrackingHelper.Track (TrackingEvents.SendReminderEmailButtonTapped);
			// The tracking event is recorded before the await. An exception from the service goes
			// to the caller, and the publish below is skipped.
			EmailReminderSuccess = await _emailReminderService.SendEmail (EmailAddress);
			// Subscribers get this instance as sender along with the result, and
			// EmailReminderSuccess already holds that result when they read it.
			_messageService.Publish (new SendReminderEmailMessage (this, EmailReminderSuccess));
		}

		public void DismissSuccessMessage ()
		{
			// Clearing the flag stops the organization screen from showing the sent notice again.
			EmailReminderSuccess = false;
			TrackingHelper.Track (TrackingEvents.EmailReminderMessageDismissed);
		}

		public void TappedContactSupport ()
		{
			TrackingHelper.Track (TrackingEvents.ContactSupport);
		}
	}
}
