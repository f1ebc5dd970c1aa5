/*
 * Registers this Android device for push notifications. When the notifications feature is enabled
 * and Google Play Services is present, it reads the Firebase Cloud Messaging token and passes it,
 * in the background, to the base class's RegisterWithJalvaLix as a GCM registration. Both success
 * and failure show an alert on the current activity and write a debug log entry. ShouldRegister
 * allows one attempt and is cleared afterwards, whatever the outcome.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Iid;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.API;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using Plugin.CurrentActivity;

namespace JalvaLix.Droid.Application
{
	public class NotificationService :  NotificationServiceBase
	{
		public NotificationService(ISettingsService settingsService, IJalvaLixApi api)
			: base(settingsService, api)
		{ }

		public override void RegisterDevice(ActionContext actionContext)
		{
			// The && short-circuits, so the Play Services check, which may show a dialog, only
			// runs when the feature is enabled.
			if (FeaturizationService.HasFeature(Feature.Notifications, actionContext) && IsPlayServicesAvailable())
			{
				_log.Debug(string.Format("Attempting to Register Device. ShouldRegister={0}", ShouldRegister));
				if (ShouldRegister)
				{
					var token = FirebaseInstanceId.Instance.Token;
					if (!string.IsNullOrWhiteSpace(token))
					{
						Console.WriteLine(string.Format("### token: [{0}] ###", token));
						// This does not wait for the server call, so RegisterDevice returns and
						// ShouldRegister is cleared before the registration result is known.
						TaskUtility.RunAsync(async () => await RegistrationSuccessful(token, actionContext));
					}
					else
					{
						RegistrationFailed("Registration with Firebase Cloud Messaging failed!");
					}

					// This is also cleared when the token is empty, so a failed attempt is not
					// retried until ShouldRegister is set again.
					ShouldRegister = false;
				}
			}
		}

		public override void RegisterUserNotificationSettings(object settings, UserContext userContext)
		{
		}

		public override void RegistrationFailed(string reason)
		{
			AlertUtility.ShowAlert(new WeakReference<Activity>(CrossCurrentActivity.Current.Activity), reason);
			_log.Debug(reason);
		}

		public override async Task RegistrationSuccessful(object token, ActionContext actionContext)
		{
			await SendToJalvaLix(token.ToString(), actionContext);
		}

		private async Task SendToJalvaLix(string channel, ActionContext actionContext)
		{
			var result = await RegisterWithJalvaLix(channel, RegistrationPlatformType.GCM, actionContext);
			if (result.Success)
			{
				var message = string.Format("Registration of [{0}] with JalvaLix notification hub was a SUCCESS.", result.ResponseDto.id);
				AlertUtility.ShowAlert(new WeakReference<Activity>(CrossCurrentActivity.Current.Activity), message);
				_log.Debug(message);
			}
			else
			{
				RegistrationFailed(string.Format("FAILED to register [{0}] with JalvaLix notification hub.", result.ResponseDto.id));
			}
		}

		private bool IsPlayServicesAvailable()
		{
			var resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CrossCurrentActivity.Current.Activity);
			// Any result other than Success returns false. Errors the user can resolve show the
			// Play Services error dialog with request code 0; other errors only log a warning.
			if (resultCode != Android.Gms.Common.ConnectionResult.Success)
			{
				if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					_log.Debug(Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
					Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog(CrossCurrentActivity.Current.Activity, resultCode, 0).Show();
				}
				else
				{
					_log.Warn("Google Play Services in not available on this device");
				}

				return false;
			}

			return true;
		}
	}
}
