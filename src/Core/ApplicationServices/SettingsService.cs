using System;
using System.Collections.Generic;
using System.IO;
using JalvaLix.Core.Domain;
using ServiceStack.Text;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Keeps the settings of every user and the device features as JSON in one file in the
	/// personal folder, so they outlive app restarts and the database wipe of a schema change.
	/// </summary>
	public class SettingsService : ISettingsService
	{
		readonly object _lock = new object ();

		class SettingsData
		{
			public Dictionary<long, UserSettings> Users { get; set; } = new Dictionary<long, UserSettings> ();
			public Dictionary<Feature, bool> DeviceFeatures { get; set; } = new Dictionary<Feature, bool> ();
		}

		static string FilePath {
			get { return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "settings.json"); }
		}

		/// <summary>
		/// A user with nothing saved gets new default settings.
		/// </summary>
		public UserSettings GetUserSetting (long userId)
		{
			UserSettings settings;
			return Load ().Users.TryGetValue (userId, out settings) ? settings : new UserSettings ();
		}

		public void SavePreferredPageUserSetting (NavigationItem page, long userId)
		{
			UpdateUser (userId, s => s.PreferredPage = page);
		}

		public void SaveLastBoardSelectedUserSetting (long boardId, long userId)
		{
			UpdateUser (userId, s => s.LastBoardSelected = boardId);
		}

		public void DeleteUserSettings (long userId)
		{
			Update (d => d.Users.Remove (userId));
		}

		public void SetDeviceFeature (Feature feature, bool enabled)
		{
			Update (d => d.DeviceFeatures [feature] = enabled);
		}

		public bool HasDeviceFeature (Feature feature)
		{
			bool enabled;
			return Load ().DeviceFeatures.TryGetValue (feature, out enabled) && enabled;
		}

		public void SaveNotificationPermissionSetting (NotificationPermission permission, long userId)
		{
			UpdateUser (userId, s => s.NotificationPermission = permission);
		}

		public void SaveInstallationIdSetting (Guid installationId, long userId)
		{
			UpdateUser (userId, s => s.InstallationId = installationId);
		}

		SettingsData Load ()
		{
			lock (_lock) {
				return File.Exists (FilePath) ? JsonSerializer.DeserializeFromString<SettingsData> (File.ReadAllText (FilePath)) ?? new SettingsData () : new SettingsData ();
			}
		}

		void UpdateUser (long userId, Action<UserSettings> change)
		{
			Update (d => {
				UserSettings settings;
				if (!d.Users.TryGetValue (userId, out settings))
					d.Users [userId] = settings = new UserSettings ();
				change (settings);
			});
		}

		void Update (Action<SettingsData> change)
		{
			lock (_lock) {
				var data = Load ();
				change (data);
				File.WriteAllText (FilePath, JsonSerializer.SerializeToString (data));
			}
		}
	}
}
