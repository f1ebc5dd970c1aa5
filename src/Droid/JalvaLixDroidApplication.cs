/*
 * Sets up the Android app process: builds the TinyIoC service container, picks the log factory
 * from settings, runs a data schema upgrade check, then starts analytics, Insights and HockeyApp
 * crash reporting. Settings are registered and resolved first, because the log factory type and
 * every analytics and crash-reporting key come from them. The schema check runs once the
 * registrations above it are in place, and the sync service is registered only after it. The same
 * instance also receives activity lifecycle callbacks and keeps the current-activity plugin
 * pointed at the most recently created, started or resumed activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using HockeyApp.Android;
using JalvaLix.Core;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Tracking;
using Segment;
using Xamarin;
using Xamarin.Auth;
using JalvaLix.Core.ViewModels;
using Plugin.CurrentActivity;
using TinyMessenger;
using TinyIoC;

namespace JalvaLix.Droid
{
	[Android.App.Application]
	public class JalvaLixDroidApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// Xamarin.Android needs this JNI-handle constructor so the runtime can create the managed
		/// peer for the Java-side application object.
		/// </summary>
		public JalvaLixDroidApplication(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
			
		}

		public static CrashManagerListener CrashManagerListener
		{
			// Every read returns a new listener instance; OnCreate reads it once when registering
			// the crash manager.
			get { return new AutoCrashManagerListener(); }
		}

		public override void OnCreate()
		{
			base.OnCreate();

			// Registering this object routes every activity's lifecycle events in the process to
			// the OnActivity methods below.
			RegisterActivityLifecycleCallbacks(this);

			var container = TinyIoCContainer.Current;

			// Registered as an existing instance, so every resolve of IApplicationSettings returns
			// this same settings object.
			container.Register(typeof(IApplicationSettings), new Settings.ApplicationSettings());

			container.Register<IHockeyAppProvider, Providers.HockeyAppProvider>();

			// resolve this here so we can set the log type
			var settings = container.Resolve<IApplicationSettings>();

			// LogFactoryType must name a type with a public parameterless constructor that
			// implements ILogFactory. Otherwise Activator or the cast throws and OnCreate stops
			// here, before any later registration.
			LogManager.LogFactory = (ILogFactory)Activator.CreateInstance(settings.LogFactoryType);

			// The account store is built from the application context and registered as a single
			// shared instance.
			container.Register(typeof(AccountStore), AccountStore.Create(Android.App.Application.Context));

			// application
			container.Register<IReachabilityManager, Application.ReachabilityManager>();
            
			// core
			container.Register<IJalvaLixApi, JalvaLixApi>();
			// With TinyIoC's default lifetime, each interface-to-type registration here hands out
			// one shared instance per container. ISyncService differs because it is marked
			// multi-instance further down.
			container.Register<IMessageService, MessageService>();
			container.Register<IUserRepository, UserRepository>();
			container.Register<IOfflineCardRepository, OfflineCardRepository>();
			container.Register<IOfflineCommentRepository, OfflineCommentRepository>();
			container.Register<IOfflineAttachmentRepository, OfflineAttachmentRepository>();
			container.Register<IAssignedCardsStateRepository, AssignedCardsStateRepository>();
			container.Register<ISubscribedCardsStateRepository, SubscribedCardsStateRepository>();
			container.Register<ICardRepository, CardRepository>();
			container.Register<IBoardRepository, BoardRepository>();
			container.Register<IBoardLiteRepository, BoardLiteRepository>();
			container.Register<ITaskboardRepository, TaskboardRepository>();
			container.Register<IAttachmentRepository, AttachmentRepository>();
			container.Register<ICommentRepository, CommentRepository>();
			container.Register<ICardStatisticsRepository, CardStatisticsRespository>();
            container.Register<ICardConnectionsRepository, CardConnectionsRespository>();

			container.Register<IAccountService, Droid.Application.AccountService>();

			// Lets any registered type that takes a Context in its constructor receive the
			// application context.
			container.Register<Context>(Android.App.Application.Context);

			container.Register<ILoginService, LoginService>();
			container.Register<IAssignedCardsViewModel, AssignedCardsViewModel>();
			container.Register<ISubscribedCardsViewModel, SubscribedCardsViewModel>();
			container.Register<ISubscribedCardsStateService, SubscribedCardsStateService>();
			container.Register<IAssignedCardsStateService, AssignedCardsStateService>();
			container.Register<ISubscribedCardService, SubscribedCardsService>();
			container.Register<IAssignedCardService, AssignedCardsService>();
			container.Register<ILocalFileUtility, Utility.LocalFileUtility>();
			container.Register<IAttachmentValidationService, AttachmentValidationService>();
			container.Register<IAttachmentService, AttachmentService>();

			container.Register<ILocalStorageService, LocalStorageService>();
			container.Register<ICardService, CardService>();
			container.Register<ICommentService, CommentService>();
			container.Register<IUserService, UserService>();
			container.Register<IBoardService, BoardService>();
			container.Register<IBoardsLiteService, BoardsLiteService>();
			container.Register<ITaskBoardService, TaskBoardService>();
            container.Register<ISecurityService, SecurityService>();
			container.Register<IUrlValidationService, UrlValidationService>();
			container.Register<ICardValidationService, CardValidationService>();
			container.Register<ISystemInfoProvider, Application.SystemInfoProvider>();
			container.Register<ILaneService, LaneService>();
			container.Register<IDeepLinkService, DeepLinkService>();
			container.Register<IDataSchemaService, DataSchemaService>();
			container.Register<IAppsAndDevicesService, AppsAndDevicesService>();
			container.Register<Application.ICardDetailsTabManager, Application.CardDetailsTabManager>();
			container.Register<IOfflineService, OfflineService>();
			container.Register<IAccountProvider, UI.Application.AccountProvider>();
			container.Register<ISubscriberErrorHandler, MessageSubscriberErrorHandler>();
			container.Register<INavigationService, NavigationService>();
			container.Register<ISettingsService, SettingsService>();
			container.Register<IGoogleAnalyticsTracker, Tracking.GoogleAnalyticsTracker>();
			container.Register<ISessionStateManager, SessionStateManager>();
			container.Register<IMoveCardService, MoveCardService>();
			container.Register<IConnectionsService, ConnectionsService>();
			container.Register<IEmailReminderService, EmailReminderService>();
			container.Register<ISegmentAnalyticsTracker, SegmentAnalyticsTracker>();
			container.Register<INotificationService, Application.NotificationService>();

			// The upgrade check runs synchronously during application startup, before the sync
			// service is registered and before any analytics or crash reporting is started.
			var schemaService = container.Resolve<IDataSchemaService>();
			schemaService.UpgradeCheck();

			// AsMultiInstance makes each resolve of ISyncService construct a new SyncService,
			// unlike the shared registrations above.
			container.Register<ISyncService, SyncService>().AsMultiInstance();

			// init this ASAP
			if(settings.SuppressSslCertWarnings)
				SslValidator.OverrideValidation();

			JalvaLixGoogleAnalytics.Init(this);

			// Segment is started only when enabled in settings, and it uses the key stored there.
			if(settings.SegmentAnalyticsEnabled)
				Analytics.Initialize(settings.SegmentAnalyticsKey);

			// The IsInitialized check keeps Insights from being initialized a second time.
			if(!Insights.IsInitialized)
			{
				// A null, empty or whitespace-only configured key falls back to the Insights
				// debug-mode key.
				var key = !string.IsNullOrWhiteSpace(settings.InsightsApiKey) ? settings.InsightsApiKey : Xamarin.Insights.DebugModeKey;

				Insights.Initialize(key, ApplicationContext, false);
			}

			// HockeyApp crash reporting is registered last, with the app id from settings and the
			// listener from the property above.
			CrashManager.Register(this, settings.HockeyAppId, CrashManagerListener);
		}

		public override void OnTerminate()
		{
			base.OnTerminate();

			// Undoes the registration made in OnCreate so this object stops receiving activity
			// callbacks.
			UnregisterActivityLifecycleCallbacks(this);
		}

		public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
		{
			// A newly created activity becomes the current activity right away, before it is
			// started or resumed.
			CrossCurrentActivity.Current.Activity = activity;
		}

		/// <summary>
		/// The empty callbacks exist only to satisfy IActivityLifecycleCallbacks. Destroying or
		/// pausing an activity leaves the current-activity reference unchanged.
		/// </summary>
		public void OnActivityDestroyed(Activity activity)
		{
			
		}

		public void OnActivityPaused(Activity activity)
		{
			
		}

		public void OnActivityResumed(Activity activity)
		{
			// Resuming, for example after returning from another activity, sets the current
			// activity back to this one.
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
		{
			
		}

		public void OnActivityStarted(Activity activity)
		{
			// Start is also tracked, so an activity that is restarted without being recreated
			// still becomes current.
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityStopped(Activity activity)
		{
			
		}
	}
}
