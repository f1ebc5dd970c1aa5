/*
 * Declares app-wide settings: server location and proxy, analytics and logging options, paging
 * sizes, cache and session lifetimes, and support links. Only Protocol, Hostname and Domain can be
 * set, and SetUrlDefaults is the single method.
 */
using System;

namespace JalvaLix.Core
{
	public interface IApplicationSettings
	{
		string AppName { get; }
        string AccountStoreServiceId { get; }

        string Protocol { get; set; }
        string Hostname { get; set; }
        string Domain { get; set; }
        bool UseWebProxy { get; }
        string WebProxy { get; }
		bool SuppressSslCertWarnings { get; }
		int MyCardsPageSize { get; }

		bool AnalyticsDryRun { get; }
		string GoogleAnalyticsKey { get; }
        int GoogleAnalyticsDispatchPeriod { get; }
        string SegmentAnalyticsKey { get; }
        bool SegmentAnalyticsEnabled { get; }

		string LogLevel { get; }
		Type LogFactoryType { get; }

		int DataSchemaVersion { get; }
		string HockeyAppId { get; }
		string InsightsApiKey { get; }
		string WebAppName { get; }
		string MyCardsFeatureName { get; }
		string SupportUrl { get; }

		/// <summary>
		/// InvalidateCacheInDays counts days, but InvalidateSessionStateInHours below counts hours,
		/// so the two lifetimes use different units.
		/// </summary>
		int InvalidateCacheInDays { get; }
		int BoardsListPageSize { get; }
		int InvalidateSessionStateInHours { get; }
		int RecentBoardSize { get; }

		bool ShowEmailReminderLink { get; }

		void SetUrlDefaults();

	}
}
