/*
 * Base for loggers: each level method passes through IsEnabled, which compares against the minimum
 * level parsed from settings, and only then reaches the abstract Log overloads a subclass writes
 * out. Overloads taking a format and arguments run FormatSafely after that check, so disabled
 * levels do no formatting. Timing methods share one static stopwatch table across all Logger
 * instances, guarded by a lock and keyed by object and caller name; each StartTiming must be
 * matched by a StopTiming for the same object and method, and both do nothing unless Debug is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Logging
{
    public abstract class Logger : ILog
    {
        /// <summary>
        /// Minimum enabled level, fixed at construction.
        /// </summary>
        private readonly LogLevel logLevel;
        /// <summary>
        /// Friendly type name that subclasses write into each line.
        /// </summary>
        protected readonly string type;
        /// <summary>
        /// Running stopwatches keyed by GetFullName; being static, keys from different loggers
        /// share one table.
        /// </summary>
        private static readonly Dictionary<string, Stopwatch> watches = new Dictionary<string, Stopwatch>();
        private static readonly object watchesLock = new object();

        protected abstract void Log(LogLevel level, object value);

        public abstract void Log(LogLevel level, Exception exc, object value);

        protected Logger(Type type, IApplicationSettings applicationSettings)
        {
            this.type = TypeUtility.GetFriendlyName(type);

		    var settings = applicationSettings;
			// Enum.Parse is case-sensitive here and throws if the setting is null or names no
			// LogLevel, so a bad setting fails construction.
			logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), settings.LogLevel);
        }

        #region Debug

        public void Debug(object value)
        {
            LogIfEnabled(LogLevel.Debug, value);
        }

        public void Debug(Exception ex, object value)
        {
            LogIfEnabled(LogLevel.Debug, ex, value);
        }

        public void Debug(Exception ex, string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Debug, ex, message, formatArgs);
        }

        public void Debug(string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Debug, message, formatArgs);
        }

        #endregion

        #region Info

        public void Info(object value)
        {
            LogIfEnabled(LogLevel.Info, value);
        }

        public void Info(Exception ex, object value)
        {
            LogIfEnabled(LogLevel.Info, ex, value);
        }

        public void Info(Exception ex, string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Info, ex, message, formatArgs);
        }

        public void Info(string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Info, message, formatArgs);
        }

        #endregion

        #region Warn

        public void Warn(object value)
        {
            LogIfEnabled(LogLevel.Warn, value);
        }

        public void Warn(Exception ex, object value)
        {
            LogIfEnabled(LogLevel.Warn, ex, value);
        }

        public void Warn(Exception ex, string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Warn, ex, message, formatArgs);
        }

        public void Warn(string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Warn, message, formatArgs);
        }

        #endregion

        #region Error

        public void Error(object value)
        {
            LogIfEnabled(LogLevel.Error, value);
        }

        public void Error(Exception ex, object value)
        {
            LogIfEnabled(LogLevel.Error, ex, value);
        }

        public void Error(Exception ex, string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Error, ex, message, formatArgs);
        }

        public void Error(string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Error, message, formatArgs);
        }

        #endregion

        #region Fatal

        public void Fatal(object value)
        {
            LogIfEnabled(LogLevel.Fatal, value);
        }

        public void Fatal(Exception ex, object value)
        {
            LogIfEnabled(LogLevel.Fatal, ex, value);
        }

        public void Fatal(string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Fatal, message, formatArgs);
        }

        public void Fatal(Exception ex, string message, params object[] formatArgs)
        {
            LogIfEnabled(LogLevel.Fatal, ex, message, formatArgs);
        }

        #endregion

        private void LogIfEnabled(LogLevel level, object value)
        {
            if (IsEnabled(level))
            {
                Log(level, value);
            }
        }

        private void LogIfEnabled(LogLevel level, Exception exc, object value)
        {
            if (IsEnabled(level))
            {
                Log(level, exc, value);
            }
        }

        /// <summary>
        /// The finished string goes to the object overload of Log.
        /// </summary>
        private void LogIfEnabled(LogLevel level, string message, params object[] formatArgs)
        {
            if (IsEnabled(level))
            {
                Log(level, message.FormatSafely(formatArgs));
            }
        }

        private void LogIfEnabled(LogLevel level, Exception exc, string message, params object[] formatArgs)
        {
            if (IsEnabled(level))
            {
                Log(level, exc, message.FormatSafely(formatArgs));
            }
        }

        /// <summary>
        /// Compares enum values numerically: with Warn configured, any level whose value is at or
        /// above Warn's is written.
        /// </summary>
        public bool IsEnabled(LogLevel level)
        {
            return level >= logLevel;
        }

        #region Timing

        /// <summary>
        /// CallerMemberName fills method with the calling member's name. A second start for the
        /// same object and method before its stop throws NotSupportedException.
        /// </summary>
        public void StartTiming(object obj, [CallerMemberName]string method = null)
        {
            if (IsEnabled(LogLevel.Debug))
            {
                string fullName = GetFullName(obj, method);
                lock (watchesLock)
                {
                    if (!watches.ContainsKey(fullName))
                    {
                        watches[fullName] = Stopwatch.StartNew();
                    }
                    else
                    {
                        throw new NotSupportedException(string.Format("{0} already exists in timing collection.", fullName));
                    }
                }
                // Logs the method name at Debug once the watch is running.
                Debug("{0}", method);
            }
        }

        public void StopTiming(object obj, [CallerMemberName]string method = null)
        {
            StopTimingWithDescription(obj, null, method);
        }

        /// <summary>
        /// Removes the watch and logs elapsed milliseconds with extra appended. With no matching
        /// start it warns instead, outside the lock, and like the rest only when Debug is enabled.
        /// </summary>
        public void StopTimingWithDescription(object obj, string extra, [CallerMemberName]string method = null)
        {
            if (IsEnabled(LogLevel.Debug))
            {
                string fullName = GetFullName(obj, method);
                lock (watchesLock)
                {
                    if (watches.ContainsKey(fullName))
                    {
                        Stopwatch sw = watches[fullName];
                        sw.Stop();
                        watches.Remove(fullName);
                        Debug("{0} completed in {1}ms. {2}", method, sw.ElapsedMilliseconds, extra);
                        return;
                    }
                }
                Warn("{0} no found in timing collection.", fullName);
            }
        }

        /// <summary>
        /// Key is type, hash code and method, e.g. "JalvaLix.Core.Domain.Lane-42.GetWip"; objects
        /// of one type with equal hash codes, such as OrganizationLinks with the same Link, share a
        /// key.
        /// </summary>
        private static string GetFullName(object obj, string method)
        {
            return string.Format("{0}-{1}.{2}", obj.GetType(), obj.GetHashCode(), method);
        }

        #endregion
    }
}
