/*
 * Notification registration for the device: success arrives with an opaque token object, failure
 * with a reason string, and RegisterWithJalvaLix sends a channel and platform name and returns a
 * NotificationRegistrationResult.
 */
using System.Threading.Tasks;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public interface INotificationService
    {
        void RegisterDevice(ActionContext actionContext);
        void NeedsRegistration ();
        Task RegistrationSuccessful(object token, ActionContext actionContext);
        void RegistrationFailed (string reason);
        void RegisterUserNotificationSettings(object settings, UserContext userContext);
        Task<NotificationRegistrationResult> RegisterWithJalvaLix (string channel, string platform, ActionContext actionContext);
    }
}
