/*
 * Launcher activity that shows a progress wheel, acts on any deep link in the launching intent,
 * and then decides which screen to open. OnResume first applies a featurization link directly and
 * passes the link URL to the deep-link service. It then runs Route on a background task. Route
 * handles an add-device link held on the app, asks the view model for the login state, and starts
 * the matching activity. Because routing runs off the UI thread, progress and navigation calls are
 * marshalled back to it.
 */
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

using JalvaLix.Core;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Core.ApplicationServices;

using JalvaLix.Droid.Utility;
using JalvaLix.Core.Enums;

namespace JalvaLix.Droid.Activities {
	// With SingleTask launch mode, a link that arrives while this activity already exists is
	// delivered to OnNewIntent rather than to a new instance.
	[Activity (
		Name = "jalvalix.droid.activities.SplashActivity",
		Theme = "@style/Theme.PageIndicatorDefaults",
		MainLauncher = true,
		Exported = true,
		LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]

	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, Icon = "@drawable/android_icon", DataScheme = "jalvalixco")]

	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, Icon = "@drawable/android_icon", DataScheme = "https", DataHost = "*.boards.example", DataPathPattern = "/Boards/View/.*")]

	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, Icon = "@drawable/android_icon", DataScheme = "https", DataHost = "*.boards.example", DataPathPattern = "/Boards/View/.*")]

	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, Icon = "@drawable/android_icon", DataScheme = "https", DataHost = "*.boards.example", DataPathPattern = "/boards/view/.*")]
	[IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, Icon = "@drawable/android_icon", DataScheme = "https", DataHost = "*.boards.example", DataPathPattern = "/boards/view/.*")]

	public class SplashActivity : LoginBaseActivity {

		RelativeLayout _progressWheel;
		ProgressBar _progressBar;

		readonly IDeepLinkService _deepLinkService = null;
		readonly SplashViewModel _viewModel = null;

		public SplashActivity()
		{
			_viewModel = new SplashViewModel ();
			// Resolved from the TinyIoC container when Android constructs the activity, so the
			// service must already be registered by then.
			_deepLinkService = TinyIoC.TinyIoCContainer.Current.Resolve<IDeepLinkService> ();
		}

		public override void OnBackPressed ()
		{
			Finish ();

			base.OnBackPressed ();
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Theme_Main is applied before SetContentView so the layout inflates with it rather
			// than with the theme declared in the attribute.
			SetTheme (Resource.Style.Theme_Main);


			SetContentView (Resource.Layout.Splash);
			_progressWheel = FindViewById<RelativeLayout> (Resource.Id.MainProgress);
			_progressBar = FindViewById<ProgressBar> (Resource.Id.ImageProgressBar);

		}

		protected override void OnNewIntent (Intent intent)
		{
			base.OnNewIntent (intent);

			// Replacing Intent lets the following OnResume see the new link instead of the
			// original launch intent.
			Intent = intent;
		}

		protected override void OnResume ()
		{
			
			base.OnResume ();

			// Only a link the service returns as a FeaturizationDeepLink toggles a feature here;
			// for any other link type the cast yields null and this step is skipped.
			if (Intent.Action == Intent.ActionView) {
				
				var feature = _deepLinkService.GetDeepLink (Intent.Data.ToString ()) as FeaturizationDeepLink;

				if (feature != null) {
					FeaturizationService.ToggleDeviceFeature(feature.Feature, feature.Enabled);
				}
			}

			// The tint set here is removed in OnPause, so each resume applies it afresh.
			_progressBar.IndeterminateDrawable.SetColorFilter (ColorUtility.GetColor (this, Resource.Color.grayShark), Android.Graphics.PorterDuff.Mode.Multiply);

			ToggleProgress (true);

			if (Intent.Action == Intent.ActionView) 
			{
				_deepLinkService.ProcessDeepLink (Intent.Data.ToString ()); 
			}
				
			// OnResume returns without waiting for Route, so the screen keeps its progress wheel
			// while login state is worked out.
			TaskUtility
				.RunAsync (
					async () => 
					{
						await Route ();
					}
				);			
		}

		protected override void OnPause ()
		{
			_progressBar.IndeterminateDrawable.ClearColorFilter ();

			base.OnPause ();
		}

		protected override void ToggleProgress (bool visible)
		{		

			// Called from the background routing task as well, so the visibility change is posted
			// to the UI thread.
			RunOnUiThread (
				() => 
				{
					if (_progressWheel != null) 
					{
						_progressWheel.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
					}
				}
			);
		}

		async Task Route ()
		{

			if (JalvaLixApp.DeepLink is AddDeviceDeepLink) 
			{
				var addDeviceResult = await _viewModel.ProcessAddDeviceDeeplink ();

				if (addDeviceResult.Success)
				{
					// An empty intent has no ActionView action, so a later resume will not process
					// the add-device link again.
					Intent = new Intent ();
				}
				else 
				{
					SendToAccountPage (addDeviceResult.Message);
					// A failed add-device link skips the login check and shows its message on the
					// account page.
					return;
				}
			}

			var state = await _viewModel.ProcessLogin ();

			switch (state.Destination) 
			{
			case Destination.Accounts:
				SendToAccountPage (state.Message);
				break;
			case Destination.Login:
				GoToLogin (state.Hostname);
				break;
			case Destination.Hostname:
				GoToHostname ();
				break;
			case Destination.LoginViaAccounts:
				GoToLogin (state.Hostname, true);
				break;
			case Destination.HostnameViaAccounts:
				GoToHostname (true);
				break;
			// Every destination not listed above, including a completed login, opens the start
			// page that the view model chooses.
			default:
				var start = await _viewModel.GetStartPage ();
				GoToStartPage (start);
				break;
			}
			 
		}


		void SendToAccountPage (IncomingPageMessage incomingMessage)
		{
			RunOnUiThread (
				() => 
				{
					var intent = new Intent (this, typeof (AccountActivity));
					// ClearTask with NewTask empties the back stack, so pressing back on the
					// account page cannot return to this activity.
					intent.SetFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
					intent.PutExtra (Intents.IncomingMessage, incomingMessage.ToJsonOrEmptyString());

					ToggleProgress (false);

					StartActivity (intent);
					Finish ();
				}
			);
		}
	}
}
