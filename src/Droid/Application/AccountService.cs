/*
 * Android account service that keeps the current user's id in private shared preferences and
 * builds deletion, switching and lookup on AccountServiceBase. Set writes the id, and optionally
 * host settings, before initializing the app; Clear removes it; GetCurrent reads it back, treating
 * 0 as no user. Delete wipes local data and the base account, then clears the stored id only if it
 * belonged to the deleted user. Failures in Delete are turned into DeleteAccountStatus values
 * rather than rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using JalvaLix.Core;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Application
{
	public class AccountService : AccountServiceBase
	{
		private readonly global::Android.Content.Context context;
		
		public AccountService(IUserService userService,
			IBoardsLiteService boardsLiteService,
			IApplicationSettings applicationSettings,
			IAccountProvider accountProvider,
			IJalvaLixApi jalvaLixApi,
			ILocalStorageService localStorageService,
			IReachabilityManager reachabilityManager,
			ISettingsService settingsService)
			: base(userService, boardsLiteService, applicationSettings, accountProvider, jalvaLixApi, localStorageService, reachabilityManager, settingsService)
		{
			// The application context is kept rather than an activity's, so the service does not
			// hold on to any screen.
			context = global::Android.App.Application.Context;
		}

		public override async Task<DeleteAccountStatus> Delete(long userId)
		{
			try
			{
				// Local data goes first and the base delete second; if either throws, the catches
				// below run and the stored current id is left as it was.
				await _localStorageService.RemoveAllData(userId);
				await base.Delete(userId);

				var prefs = context.GetSharedPreferences(context.GetString(Resource.String.prefs_name), FileCreationMode.Private);
				// A missing key reads as 0, which matches no real user id here.
				var currentUserId = prefs.GetLong(context.GetString(Resource.String.prefs_current_userid), 0);

				if (userId == currentUserId)
				{
					Clear();
				}

				return DeleteAccountStatus.Succeeded;
			}
			catch (RemoveUserDeviceFailedException ex)
			{
				_log.Warn(ex, "An error occurred removing the apps and devices token for user {0}", userId);
				return DeleteAccountStatus.TokenFailed;
			}
			catch (ExternalStorageNotAvailableException ex)
			{
				_log.Warn(ex, "An error occurred accessing External Storage for user {0}", userId);
				return DeleteAccountStatus.ExternalStorageFailed;
			}
			catch (Exception ex)
			{
				_log.Error(ex, "An error occurred deleting user {0}", userId);
				return DeleteAccountStatus.Failed;
			}
		}

		public override async Task Set(long userId, bool shouldInitializeJalvaLixApp, OrganizationLink organization = null)
		{
			var prefs = context.GetSharedPreferences(context.GetString(Resource.String.prefs_name), FileCreationMode.Private);
			var editor = prefs.Edit();

			// Remove and put go through one editor, and Commit writes them synchronously before
			// the app is initialized.
			editor.Remove(context.GetString(Resource.String.prefs_current_userid));
			editor.PutLong(context.GetString(Resource.String.prefs_current_userid), userId);
			editor.Commit();

			// Without an organization the previous hostname and domain stay in place.
			if (organization != null)
			{
				_applicationSettings.Hostname = organization.HostName;
				_applicationSettings.Domain = organization.Domain;
			}

			await InitializeJalvaLixApp(shouldInitializeJalvaLixApp);
		}

		public override void Clear()
		{
			var prefs = context.GetSharedPreferences(context.GetString(Resource.String.prefs_name), FileCreationMode.Private);
			var editor = prefs.Edit();

			editor.Remove(context.GetString(Resource.String.prefs_current_userid));
			editor.Commit();
		}

		public override JalvaLixAccount GetCurrent()
		{
			var prefs = context.GetSharedPreferences(context.GetString(Resource.String.prefs_name), FileCreationMode.Private);
			var currentUserId = prefs.GetLong(context.GetString(Resource.String.prefs_current_userid), 0);

			// A stored 0 means no current user; otherwise the first account from GetAll with that
			// id is returned, or null if none matches.
			if (currentUserId == 0) return null;

			return GetAll().FirstOrDefault(a => a.UserId == currentUserId);
		}
	}
}
