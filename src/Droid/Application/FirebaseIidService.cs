/*
 * Reacts to Firebase instance-ID refresh events by asking the notification service to register
 * again; the log records only whether a token is present, not the token itself.
 */
using Android.App.Job;
using Android.Content;
using Firebase.Iid;
using HockeyApp;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Logging;
using TinyIoC;

namespace JalvaLix.Droid.Application
{
    [Android.App.Service]
	[Android.App.IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class FirebaseIidService: FirebaseInstanceIdService
	{
		static readonly ILog _log = LogManager.GetLogger(typeof(FirebaseIidService));

		public override void OnTokenRefresh()
		{
			var refreshedToken = FirebaseInstanceId.Instance.Token;
			_log.Debug($"##### Refreshed token received: {!string.IsNullOrEmpty(refreshedToken)} #####");
			TinyIoCContainer.Current.Resolve<INotificationService>().NeedsRegistration();
		}
	}
}
