/*
 * Per-user settings stored by user id (preferred page, last selected board, notification
 * permission, installation id) plus device feature flags; both enums start with NotSet, so it is
 * their default value.
 */
using System;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public enum NavigationItem
    {
        NotSet,
        MyBoards,
        MyCards
    }

    public enum NotificationPermission
    {
        NotSet,
        Allowed,
        Denied
    }

	public interface ISettingsService 
	{
		UserSettings GetUserSetting (long userId);

		void SavePreferredPageUserSetting (NavigationItem page, long userId);
		void SaveLastBoardSelectedUserSetting (long boardId, long userId);
		void DeleteUserSettings(long userId);
        /// <summary>
        /// Device features take no user id, unlike the other settings.
        /// </summary>
        void SetDeviceFeature(Feature feature, bool enabled);
        bool HasDeviceFeature(Feature feature);
        void SaveNotificationPermissionSetting(NotificationPermission permission, long userId);
        void SaveInstallationIdSetting(Guid installationId, long userId);
	}
}
