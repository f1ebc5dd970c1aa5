/*
 * Sends a reminder email through the API without authentication and reports success as a boolean,
 * turning failures into false after logging them.
 */
using System;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.API.DTO;

namespace JalvaLix.Core.ApplicationServices
{
	public class EmailReminderService : IEmailReminderService
	{
		static readonly ILog _log = LogManager.GetLogger (typeof(EmailReminderService));

		readonly IJalvaLixApi _api;
		readonly IApplicationSettings _settings;

		public EmailReminderService (IJalvaLixApi api, IApplicationSettings settings)
		{
			_api = api;
			_settings = settings;
		}

		/// <summary>
		/// Builds an unauthenticated connection description from the app settings. Returns true
		/// once the API call completes and false on any exception. An UnprocessableEntity API
		/// response is logged only at Debug level; every other failure is logged at Error.
		/// </summary>
		public async Task<bool> SendEmail (string emailAddress)
		{
			try {
				var noAuth = new NoAuthorization {
					Hostname = _settings.Hostname,
					Authenticate = false,
					Domain = _settings.Domain,
					Protocol = _settings.Protocol,
				};
				await _api.SendReminderEmail (noAuth, new EmailReminderDto { emailAddress = emailAddress });
				return true;
			} catch (Exception ex) {
				if (ex is JalvaLixAPIException && (ex as JalvaLixAPIException).ResponseCode == ResponseCode.UnprocessableEntity) {
					_log.Debug (ex);
				} else {
					_log.Error (ex);
				}
			}

			return false;
		}
	}
}
