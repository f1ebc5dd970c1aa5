/*
 * Converts dates to and from year-month-day text using the invariant culture, so output does not
 * depend on the device's locale.
 */
using System;
using System.Globalization;
using JalvaLix.Core.Logging;

namespace JalvaLix.Core.Utility
{
	public static class DateUtility
	{
		public const string ISO8601_DATE_FORMAT = "yyyy-MM-dd";
		static readonly ILog log = LogManager.GetLogger(typeof(DateUtility));

		public static string ToIso8601DateString(this DateTime datetime)
		{
			// The time of day is dropped; only the date part is written.
			return datetime.ToString(ISO8601_DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		public static DateTime FromIso8601DateString(this string datetime)
		{			
			try
			{
				return DateTime.ParseExact(datetime, ISO8601_DATE_FORMAT, CultureInfo.InvariantCulture);
			}
			catch(Exception ex)
			{
				log.Error(ex, "Unable to parse Card Date value '{0}' with Iso8601 date format.", datetime);
				// Any parse failure, including null input which ParseExact rejects, is logged and
				// replaced with today's date at midnight instead of being thrown.
				return DateTime.Now.Date;
			}
		}
	}
}
