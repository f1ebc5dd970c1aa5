/*
 * Supplies fixed application settings for the Android app. Only hostname, domain and protocol can
 * be changed; SetUrlDefaults, which the constructor calls, resets them. Every other member is a
 * getter returning a constant.
 */
using System;
using JalvaLix.UI.Logging;

namespace JalvaLix.Droid.Settings
{
	public class ApplicationSettings : Core.IApplicationSettings
	{
		/// <summary>
		/// Backing fields for the only settable values, filled by SetUrlDefaults on construction.
		/// </summary>
		string hostname;
		string domain;
		string protocol;

		public ApplicationSettings ()
		{
			SetUrlDefaults();
		}

		public string Hostname
		{
			get { return hostname; }
			set { hostname = value; }
		}

		public string Domain
		{
			get { return domain; }
			set { domain = value; }
		}

		public string Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}

		/// <summary>
		/// Always false.
		/// </summary>
		public bool SuppressSslCertWarnings
		{
			get { return false; }
		}

		public int MyCardsPageSize
		{
			get { return 24; }
		}

		public bool AnalyticsDryRun
		{
			get { return false; }
		}

		public string GoogleAnalyticsKey
		{
			get { return "YOUR_GOOGLE_ANALYTICS_KEY"; }
		}

        public int GoogleAnalyticsDispatchPeriod
        {
            get { return 20; }
        }

		public string SegmentAnalyticsKey
		{
			get { return string.Empty; }
		}

		public bool SegmentAnalyticsEnabled
		{
			get { return false; }
		}

		public string LogLevel
		{
			get { return "Error";}
		}

		public Type LogFactoryType
		{
			get { return typeof (AggregateLogFactory); }
		}

		public bool UseWebProxy
		{
			get { return false; }
		}

		public string WebProxy
		{
			get { return string.Empty; }
		}

        public int DataSchemaVersion
        {
            // A constant; raising it is the only way this class can report a different data schema
            // version.
            get { return 32; }
        }

        public string AppName
        {
            get { return "LeanPlanner"; }
        }
			
		public string AccountStoreServiceId
		{
			get { return "JalvaLix"; }
		}

		public string HockeyAppId
		{
			get { return "YOUR_HOCKEYAPP_ID"; }
		}

		public string InsightsApiKey
		{
			get { return "YOUR_INSIGHTS_API_KEY"; }
		}

        public string WebAppName
        {
            get { return "LeanPlanner"; }
        }

		public string MyCardsFeatureName
		{
			get { return "My Cards"; }
		}
		public string SupportUrl
		{
			get { return "http://help.example/index.htm"; }
		}

		public int InvalidateCacheInDays
		{
			get { return 10; }
		}

		public int BoardsListPageSize
		{
			get { return 500; }
		}

		public int InvalidateSessionStateInHours
		{
			get { return 8; }
		}

		public int RecentBoardSize	
		{
			get { return 10; }
		}

		public bool ShowEmailReminderLink
		{
			get { return false; }
		}

        /// <summary>
        /// Puts all three URL parts back to their built-in values, overwriting anything set through
        /// the properties.
        /// </summary>
        public void SetUrlDefaults()
        {
            hostname = "login";
            domain = "service.example";
            protocol = "https";
        }
    }
}
