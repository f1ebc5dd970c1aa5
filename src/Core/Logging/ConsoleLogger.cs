/*
 * Console output for Logger: Debug, Info and Warn go to standard output, Error and Fatal to
 * standard error. Both Log overrides reduce their input to one string and pass it to the private
 * formatter.
 */
using System;
using System.Globalization;
using System.Threading;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Logging
{
	public class ConsoleLogger : Logger
	{
		public ConsoleLogger(Type type, IApplicationSettings applicationSettings)
			: base(type, applicationSettings)
		{
		}

		protected override void Log(LogLevel level, object value)
		{
			Log(level, null, value);
		}

		public override void Log(LogLevel level, Exception exc, object value)
		{
			var excString = exc == null ? string.Empty : exc.ToString();
			var valueString = value == null ? string.Empty : value.ToString();
			// A space separates value and exception only when both are present; otherwise
			// whichever is non-empty stands alone.
			var message = (valueString != string.Empty) && (excString != string.Empty)
				? valueString + " " + excString
				: valueString + excString;

			Log(level, message);
		}

        private void Log(LogLevel level, string message)
        {
            var logLevelString = level.AsString();
            // Local time on a 12-hour clock with no AM/PM marker, so a full line reads like
            // "03:15:07.1234 - [WARN] (5) Lane - text".
            var currentTime = string.Format("{0} - ", DateTime.Now.ToString("hh:mm:ss.ffff", CultureInfo.InvariantCulture));
            var formattedMessage = string.Format("{0}[{1}] ({2}) {3} - {4}", currentTime, logLevelString, Thread.CurrentThread.ManagedThreadId, type, message);

            switch (level)
            {
                case LogLevel.Debug:
                case LogLevel.Info:
                case LogLevel.Warn:
                    Console.WriteLine(formattedMessage);
                    break;
                case LogLevel.Error:
                case LogLevel.Fatal:
                    Console.Error.WriteLine(formattedMessage);
                    break;
            }
        }
	}
}
