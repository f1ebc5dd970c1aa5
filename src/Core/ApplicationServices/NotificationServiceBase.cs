/*
 * Shared base for platform push-notification services. Subclasses handle the device registration
 * callbacks, while this class registers the device's channel with the server. RegisterWithJalvaLix
 * first resolves a per-user installation id, creating and persisting one on first use through the
 * settings service, and then calls the API with it. NeedsRegistration only raises the protected
 * ShouldRegister flag for subclasses to act on.
 */
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using System;
using JalvaLix.Core.Logging;

namespace JalvaLix.Core.ApplicationServices
{
	public abstract class NotificationServiceBase : INotificationService
	{
        protected static readonly ILog _log = LogManager.GetLogger(typeof(NotificationServiceBase));

		private readonly IJalvaLixApi _api;
		protected readonly ISettingsService _settingsService;

		public abstract void RegisterDevice (ActionContext actionContext);

		public abstract Task RegistrationSuccessful (object token, ActionContext actionContext);

		public abstract void RegistrationFailed (string reason);

		public abstract void RegisterUserNotificationSettings (object settings, UserContext userContext);

		protected NotificationServiceBase (ISettingsService settingsService, IJalvaLixApi api)
		{
			_settingsService = settingsService;
			_api = api;
		}

		protected bool ShouldRegister { get; set; }

		public void NeedsRegistration ()
		{
			ShouldRegister = true;
		}

		/// <summary>
		/// API failures do not throw: on any exception this logs and returns the request DTO with
		/// Success false. A missing UserContext or User fails before the try block, so that
		/// exception reaches the caller.
		/// </summary>
		public async Task<NotificationRegistrationResult> RegisterWithJalvaLix (string channel, string platform, ActionContext actionContext)
		{
			var installationId = GetInstallationId (actionContext.UserContext);
			var notificationDto = new NotificationRegistrationDto {
				platform = platform,
				channel = channel,
			};

            var result = new NotificationRegistrationResult();

			try {
				result.ResponseDto = await _api.RegisterForNotifications (installationId, notificationDto, actionContext);
				result.Success = true;
				return result;
			} catch (Exception ex) {
				_log.Error (ex);
			}

			result.ResponseDto = notificationDto;
			result.ResponseDto.id = installationId;
			result.Success = false;
			return result;
		}

		private string GetInstallationId (UserContext userContext)
		{
			var userId = userContext.User.Id;
			var userSettings = _settingsService.GetUserSetting (userId);
			Guid installationId = userSettings.InstallationId;

			// An unset Guid means no id has been stored for this user yet. The new id is saved so
			// later registrations reuse it.
			if (userSettings.InstallationId == default(Guid)) {
				installationId = Guid.NewGuid ();
				_settingsService.SaveInstallationIdSetting (installationId, userId);
			}

			return installationId.ToString ();
		}
	}
}
