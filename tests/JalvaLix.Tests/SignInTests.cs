/*
 * Walks the app's sign-in flow in the test host: first start and routing, the hostname page, log
 * in, the reminder email, add-device links, the accounts list and leaving. It also calls
 * SplashViewModel.ProcessLogin and ILoginService directly. Services come from the TinyIoC
 * container that each App fills. An App started with keepData reuses what the App before it saved,
 * so those tests depend on the order of their using blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid;
using JalvaLix.Droid.Activities;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 1–8: launch and routing, hostname, log in, reminder, add device, accounts, leave.</summary>
	public class SignInTests
	{
		const string AddDeviceLink = "http://acme.service.example/adduserdevice/a1b2c3d4e5f60718";

		static IAccountService Accounts => TinyIoCContainer.Current.Resolve<IAccountService>();

		/// <summary>
		/// Runs the async call on the thread pool and blocks the test until its result is ready.
		/// </summary>
		static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

		[Fact]
		public void Job1_FirstStartAsksForTheHostnameThenASavedAccountOpensTheStartPage()
		{
			using (var app = new App())
			{
				Assert.IsType<HostnameActivity>(app.Host.CurrentActivity);
				app.SignIn();
				Assert.Contains("Write the login page", app.Screen);
			}
			// A second start with the account kept goes straight to My Cards.
			using (var app = new App(keepData: true))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
			}
			// Offline, the start still reaches My Cards, and the user's name comes from local
			// data.
			using (var app = new App(keepData: true, online: false))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
				Assert.Equal("Ann Archer", JalvaLixApp.UserContext.User.FullName);
			}
		}

		[Fact]
		public void Job2_ContinueFollowsTheHostnameAndOfflineShowsTheBanner()
		{
			using (var app = new App())
			{
				// Continue stays disabled until a hostname is typed.
				Assert.Contains("continue_btn Button \"Continue\" disabled", app.Screen);
				app.Host.SetOnline(false);
				Assert.Contains("offline_indicator_textview TextView \"You are offline\"", app.Screen);
				app.Host.SetOnline(true);
				app.Host.Type("hostname_et", "acme");
				// The line ending straight after "Continue" shows that the disabled marker is
				// gone.
				Assert.Contains("continue_btn Button \"Continue\"\n", app.Screen);
				app.Host.Tap("continue_btn");
				Assert.IsType<LoginActivity>(app.Host.CurrentActivity);
				Assert.Contains("login_organizations_url TextView \"acme.service.example\"", app.Screen);
			}
		}

		[Fact]
		public void Job3_LogInRefusesAWrongPasswordAndAnUnknownOrganisationThenSignsIn()
		{
			using (var app = new App())
			{
				// A wrong password at acme and the host "login" both get the no-match message,
				// which names the host that was tried.
				foreach (var (host, password) in new[] { ("acme", "wrong"), ("login", "pass") })
				{
					app.Host.Type("hostname_et", host);
					app.Host.Tap("continue_btn");
					app.Host.Type("login_email_input", "ann@acme.example");
					app.Host.Type("password_input", password);
					app.Host.Tap("login_button");
					app.Host.Idle();
					Assert.Contains($"login_message TextView \"We couldn't find a match for that username and password in {host}.service.example.\"", app.Screen);
					app.Host.Back();
				}
				// Neither failed attempt saves an account.
				Assert.False(Accounts.Any());
				app.Host.Type("hostname_et", "acme");
				app.Host.Tap("continue_btn");
				app.Host.Tap("contact_support_link");
				// Contact support leaves the app through an external intent carrying the help URL.
				Assert.Equal("http://help.example/index.htm", app.Host.ExternalIntents.Last().Data.ToString());
				app.Host.Back();
				app.SignIn();
				Assert.Equal("ann@acme.example", Accounts.GetCurrent().UserName);
			}
		}

		[Fact]
		public void Job4_AReminderEmailGoesToAKnownAddressOnly()
		{
			using (var app = new App())
			{
				// The help link that opens the reminder is hidden while ShowEmailReminderLink is off.
				app.Host.Ui(() => app.Host.CurrentActivity.FindViewById(Resource.Id.help_tv).PerformClick());
				app.Host.Idle();
				app.Host.Type("EmailReminder_TextEntry_EditText", "nobody@acme.example");
				app.Host.Tap("EmailReminder_SendEmail_Button");
				app.Host.Idle();
				// An address the server does not know gets the failure message and stays on the
				// page.
				Assert.Contains("Something went wrong and we were unable to send you an email. Please try again.", app.Screen);
				app.Host.Type("EmailReminder_TextEntry_EditText", "ann@acme.example");
				app.Host.Tap("EmailReminder_SendEmail_Button");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is HostnameActivity);
				app.Host.Idle();
				// A known address returns to the hostname page and confirms with a snackbar.
				Assert.Contains("snackbar \"A reminder email has been sent to ann@acme.example.\"", app.Screen);
			}
		}

		[Fact]
		public void Job5_AnAddDeviceLinkSignsInOnceThenTheUsedLinkIsRefused()
		{
			using (var app = new App(link: AddDeviceLink))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
				// An add-device link signs in with a token, not a password.
				Assert.Equal(AuthorizationType.Token, Accounts.GetCurrent().AuthorizationType);
				// Sending the same link again shows it is single-use: the Accounts page reports it
				// invalid.
				app.Host.Link(AddDeviceLink);
				app.Host.WaitUntil(() => app.Host.CurrentActivity is AccountActivity);
				app.Host.Idle();
				Assert.Contains("The account link is invalid or has expired.", app.Screen);
			}
		}

		[Fact]
		public void Job6_ASavedAccountSignsInFromTheAccountsScreen()
		{
			using (var app = new App())
				app.SignIn();
			// With the account kept, the override link opens the Accounts page, and picking the
			// first row signs in.
			using (var app = new App(link: App.OverrideLink, keepData: true))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is AccountActivity);
				app.Host.Idle();
				app.Host.Item("accountLogin_listView", 0);
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
			}
		}

		[Fact]
		public void Job7_RemovingAnAccountDeletesTheDeviceAndTheLocalDataThenItCanSignInAnew()
		{
			using (var app = new App(link: AddDeviceLink))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
				var token = Accounts.GetCurrent().Secret;
				var login = TinyIoCContainer.Current.Resolve<ILoginService>();
				// The device's token signs in to exactly one organisation while the account
				// exists.
				Assert.Single(Run(() => login.Login("acme", "ann@acme.example", token, AuthorizationType.Token)));
				app.Host.Link(App.OverrideLink);
				app.Host.WaitUntil(() => app.Host.CurrentActivity is AccountActivity);
				app.Host.Idle();
				app.Host.LongItem("accountLogin_listView", 0);
				app.Host.Menu("remove");
				app.Host.DialogButton("Yes");
				app.Host.Idle();
				Assert.Contains("accountLogin_listView ListView 0 rows", app.Screen);
				// Removing the account deletes user 1's database and revokes the token, so the
				// same login now returns no organisation.
				Assert.False(File.Exists(Path.Combine(App.FilesDir, "data-1.db")));
				Assert.Empty(Run(() => login.Login("acme", "ann@acme.example", token, AuthorizationType.Token)));
				app.Host.Tap("accountLogin_relativeLayout_newAccountLogin");
				app.SignIn();
			}
		}

		[Fact]
		public void Job8_LeavingFromTheDrawerKeepsTheAccountButNoneIsCurrent()
		{
			using (var app = new App())
			{
				app.SignIn();
				app.Host.Menu("home");
				app.Host.Menu("Accounts");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is AccountActivity);
				app.Host.Idle();
				Assert.Contains("[0] ann@acme.example | Acme", app.Screen);
				// Leaving keeps the account row, but there is no current account or user context
				// afterwards.
				Assert.Null(Accounts.GetCurrent());
				Assert.Null(JalvaLixApp.UserContext);
			}
		}

		[Fact]
		public void ProcessLoginRoutesEachAccountStatus()
		{
			using (var app = new App())
			{
				// route returns ProcessLogin's destination, hostname and message as one tuple, so
				// each case can be compared in a single assert.
				Func<object> route = () =>
				{
					var r = Run(() => new SplashViewModel().ProcessLogin());
					return (r.Destination, r.Hostname, r.Message);
				};
				var beta = new BoardDeepLink { Organization = "beta", Domain = "service.example" };
				JalvaLixApp.DeepLink = beta;
				// With no account, a deep link to beta leads to the login page for beta. With no
				// link, the hostname page opens.
				Assert.Equal((Destination.Login, "beta", IncomingPageMessage.None), route());
				JalvaLixApp.DeepLink = null;
				Assert.Equal((Destination.Hostname, (string)null, IncomingPageMessage.None), route());

				app.SignIn();
				var acme = Accounts.GetCurrent().Organization;
				JalvaLixApp.Clear();
				// Once the app state is cleared, a current account still signs in silently and
				// restores the user context.
				Assert.Equal((Destination.None, (string)null, IncomingPageMessage.None), route());
				Assert.Equal("Ann Archer", JalvaLixApp.UserContext.User.FullName);
				Accounts.Clear();
				JalvaLixApp.Clear();
				// Saved accounts with none current lead to Accounts, or to LoginViaAccounts when
				// there is a deep link.
				Assert.Equal((Destination.Accounts, (string)null, IncomingPageMessage.None), route());
				JalvaLixApp.DeepLink = beta;
				Assert.Equal((Destination.LoginViaAccounts, "beta", IncomingPageMessage.None), route());
				JalvaLixApp.DeepLink = null;

				// The saved account no longer passes the server's check: a changed password, a revoked token, a host gone.
				Func<string, AuthorizationType, OrganizationLink, object> saved = (secret, type, org) =>
				{
					Accounts.Store(1, "ann@acme.example", secret, type, org);
					Run(async () => { await Accounts.Set(1, false); return 0; });
					JalvaLixApp.Clear();
					return route();
				};
				// A changed password goes back to the login page for acme. A revoked token goes to
				// Accounts with TokenFailedToAuthenticate. An unreachable host goes to Accounts
				// with LoginFailed.
				Assert.Equal((Destination.LoginViaAccounts, "acme", IncomingPageMessage.None), saved("changed", AuthorizationType.Basic, acme));
				Assert.Equal((Destination.Accounts, (string)null, IncomingPageMessage.TokenFailedToAuthenticate), saved("revoked", AuthorizationType.Token, acme));
				var gone = new OrganizationLink { Link = "http://gone.service.example", HostName = "gone", Title = "Gone" };
				Assert.Equal((Destination.Accounts, (string)null, IncomingPageMessage.LoginFailed), saved("pass", AuthorizationType.Basic, gone));
			}
		}

		[Fact]
		public void LoginListsTheVerifiedOrganisationsOfTheEmail()
		{
			using (var app = new App())
			{
				var login = TinyIoCContainer.Current.Resolve<ILoginService>();
				var orgs = Run(() => login.Login("acme", "ann@acme.example", "pass"));
				// ann's email is verified in acme as user 1 and in beta as user 3.
				Assert.Equal(new[] { "acme:1", "beta:3" }, orgs.Select(o => o.HostName + ":" + o.UserId));
				Assert.Empty(Run(() => login.Login("acme", "ann@acme.example", "wrong")));
				var noOrgs = Assert.Throws<JalvaLixAPIException>(() => Run(() => login.Login("acme", "nobody@acme.example", "pass")));
				// An email with no organisation throws NoData. A hostname containing a space
				// throws UnauthorizedAccess.
				Assert.Equal(ResponseCode.NoData, noOrgs.ResponseCode);
				var badUrl = Assert.Throws<JalvaLixAPIException>(() => Run(() => login.Login("no such", "ann@acme.example", "pass")));
				Assert.Equal(ResponseCode.UnauthorizedAccess, badUrl.ResponseCode);
			}
		}
	}
}
