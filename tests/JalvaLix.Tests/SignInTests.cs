using JalvaLix.Droid.Activities;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 1–8: launch and routing, hostname, log in, reminder, add device, accounts, leave.</summary>
	public class SignInTests
	{
		[Fact]
		public void Job1_FirstStartAsksForTheHostnameThenASavedAccountOpensTheStartPage()
		{
			using (var app = new App())
			{
				Assert.IsType<HostnameActivity>(app.Host.CurrentActivity);
				app.SignIn();
				Assert.Contains("Write the login page", app.Screen);
			}
			using (var app = new App(keepData: true))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
			}
		}
	}
}
