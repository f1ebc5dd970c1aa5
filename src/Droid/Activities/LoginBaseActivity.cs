/*
 * Base for the sign-in screens: it resolves the messaging, connectivity and settings services from
 * the TinyIoC container when constructed, and provides navigation helpers to the start page, the
 * login screen and hostname entry. Each helper builds an Intent, hides the subclass's progress
 * indicator through ToggleProgress and starts the activity on the UI thread. With viaAccounts set,
 * the intent targets AccountActivity with a flag extra, which that activity's OnResume turns into
 * the actual redirect.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Models;
using TinyIoC;

namespace JalvaLix.Droid.Activities
{
	public abstract class LoginBaseActivity : AppCompatActivity
	{
		protected readonly IMessageService _messageService;
		protected readonly IReachabilityManager _reachabilityManager;
		protected readonly IApplicationSettings _applicationSettings;

		protected LoginBaseActivity()
			: base()
		{
			// Resolved in the constructor, so the services exist before OnCreate runs; the
			// container must have them registered by then.
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		protected abstract void ToggleProgress(bool visible);

		/// <summary>
		/// Requires a signed-in user and throws if UserContext has none. Any destination not listed
		/// below throws. The clear-task flags make the new screen replace the whole task, and this
		/// activity finishes as well.
		/// </summary>
		protected void GoToStartPage(StartPageResult startPageResult)
		{
			RunOnUiThread(() =>
			{
				if (JalvaLixApp.UserContext?.User == null)
				{
					throw new ArgumentNullException("UserContext User was null when proceeding to start page.");
				}

				Intent intent;
				switch (startPageResult.Destination)
				{
					// The deep link is cast by destination, so the caller must set
					// JalvaLixApp.DeepLink to the matching subtype. It is cleared once consumed so
					// it is not followed twice.
					case Destination.CardDetailsViaDeeplink:
						intent = new Intent(this, typeof(BoardActivity));
						intent.PutExtra(Intents.CardId, ((CardDeepLink)JalvaLixApp.DeepLink).CardId);
						intent.PutExtra(Intents.IsDeeplink, true);
						JalvaLixApp.DeepLink = null;
						break;
					case Destination.BoardViaDeeplink:
						intent = new Intent(this, typeof(BoardActivity));
						intent.PutExtra(Intents.BoardId, ((BoardDeepLink)JalvaLixApp.DeepLink).BoardId);
						intent.PutExtra(Intents.IsDeeplink, true);
						JalvaLixApp.DeepLink = null;
						break;
					case Destination.MyBoards:
						intent = new Intent(this, typeof(BoardActivity));
						break;
					case Destination.MyCards:
						intent = new Intent(this, typeof(MyCardsActivity));
						break;
					default:
						throw new NotSupportedException(string.Format("Start Page Destination {0} is not supported.", startPageResult.Destination));
				}

				intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

				ToggleProgress(false);
				StartActivity(intent);
				Finish();
			});
		}

		/// <summary>
		/// With viaAccounts, the accounts screen receives the GoToLogin flag and redirects in its
		/// OnResume. With clearTheStack, the task is replaced and the target is asked to hide its
		/// back button. The hostname extra goes to either target.
		/// </summary>
		protected void GoToLogin(string hostname, bool viaAccounts = false, bool clearTheStack = false)
		{
			Intent intent;
			if (viaAccounts)
			{
				intent = new Intent(this, typeof(AccountActivity));
				intent.PutExtra(Intents.GoToLogin, viaAccounts);
			}
			else
			{
				intent = new Intent(this, typeof(LoginActivity));
			}
			intent.PutExtra(Intents.Hostname, hostname);

			if (clearTheStack)
			{
				intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
				intent.PutExtra(Intents.HideBackButton, true);
			}

			RunOnUiThread(() =>
			{
				ToggleProgress(false);
				StartActivity(intent);
			});
		}

		/// <summary>
		/// Follows the same routing and stack rules as GoToLogin, but carries no hostname.
		/// </summary>
		protected void GoToHostname(bool viaAccounts = false, bool clearTheStack = false)
		{
			Intent intent;
			if (viaAccounts)
			{
				intent = new Intent(this, typeof(AccountActivity));
				intent.PutExtra(Intents.GoToHostname, viaAccounts);
			}
			else
			{
				intent = new Intent(this, typeof(HostnameActivity));
			}

			if (clearTheStack)
			{
				intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
				intent.PutExtra(Intents.HideBackButton, true);
			}

			RunOnUiThread(() =>
			{
				ToggleProgress(false);
				StartActivity(intent);
			});
		}
	}
}
