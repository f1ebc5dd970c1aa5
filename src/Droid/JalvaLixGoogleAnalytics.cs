/*
 * Holds a process-wide Google Analytics instance and tracker. Init configures them from
 * IApplicationSettings resolved through TinyIoC, using the tracker key, local dispatch period and
 * dry-run flag. Both properties stay null until Init runs.
 */
using Android.Content;
using Android.Gms.Analytics;
using JalvaLix.Core;
using TinyIoC;

namespace JalvaLix.Droid
{
	public static class JalvaLixGoogleAnalytics
	{
		public static Tracker Tracker { get; private set; }
		public static GoogleAnalytics Instance { get; private set; }
			
		public static void Init(Context context)
		{
			var settings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			Instance = GoogleAnalytics.GetInstance(context);

			Tracker = Instance.NewTracker(settings.GoogleAnalyticsKey);
			Instance.SetLocalDispatchPeriod(settings.GoogleAnalyticsDispatchPeriod);
			Instance.SetDryRun(settings.AnalyticsDryRun);
		}
	}
}
