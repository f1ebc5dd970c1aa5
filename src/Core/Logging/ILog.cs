/*
 * Levelled logger: Debug, Info, Warn, Error and Fatal each accept an object or a format string
 * with args, with or without an Exception. Timing calls take an object and get the method name
 * through CallerMemberName.
 */
using System;
using System.Runtime.CompilerServices;

namespace JalvaLix.Core.Logging
{
    public interface ILog
    {
        /// <summary>
        /// Lets callers test a LogLevel before building a message.
        /// </summary>
        bool IsEnabled (LogLevel level);

        void Debug (object value);
        void Debug (string message, params object[] args);
        void Debug (Exception exception, object value);
        void Debug (Exception exception, string message, params object[] args);

        void Info (object value);
        void Info (string message, params object[] args);
        void Info (Exception exception, object value);
        void Info (Exception exception, string message, params object[] args);

        void Warn (object value);
        void Warn (string message, params object[] args);
        void Warn (Exception exception, object value);
        void Warn (Exception exception, string message, params object[] args);

        void Error (object value);
        void Error (string message, params object[] args);
        void Error (Exception exception, object value);
        void Error (Exception exception, string message, params object[] args);

        void Fatal (object value);
        void Fatal (string message, params object[] args);
        void Fatal (Exception exception, object value);
        void Fatal (Exception exception, string message, params object[] args);

        /// <summary>
        /// The compiler fills method with the calling member's name, so callers normally omit it;
        /// StopTimingWithDescription also takes extra text.
        /// </summary>
        void StartTiming (object obj, [CallerMemberName] string method = null);
        void StopTiming (object obj, [CallerMemberName] string method = null);
        void StopTimingWithDescription (object obj, string extra, [CallerMemberName] string method = null);
    }
}
