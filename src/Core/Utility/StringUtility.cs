using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JalvaLix.Core.Logging;

namespace JalvaLix.Core.Utility
{
    public static class StringUtility
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(StringUtility));

        /// <summary>
        /// Calls ToString method on each object in the list, and appends a comma
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static string AsCommaSeparatedList<T>(this IEnumerable<T> list, Func<T, object> expression)
        {
            // Joins with a bare comma and no space, unlike the overload below; a null from
            // expression throws on ToString.
            return String.Join(",", list.Select(expression).Select(o => o.ToString()).ToArray());
        }

        /// <summary>
        /// Calls ToString method on each object in the list, and appends a comma
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string AsCommaSeparatedList<T>(this IEnumerable<T> list)
        {
            // Separator here is comma plus space, e.g. [1,2,3] gives "1, 2, 3".
            return String.Join(", ", list.Select(o => o.ToString()).ToArray());
        }

        /// <summary>
        /// Delimits a string, by a character (comma by default), and returns a list of trimmed strings.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static List<string> ToList(this string value, char separator = ',')
        {
            var returnValue = new List<string>();
            // Null or whitespace input yields an empty list rather than one blank entry; inner
            // empty pieces are kept, so "a,,b" gives three items.
            if (!String.IsNullOrWhiteSpace(value))
            {
                foreach (var s in value.Split(separator))
                {
                    returnValue.Add(s.Trim());
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Formats the value of the current instance using a specified format and 
        /// the application's current culture.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string Format(this string input, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, input, args);
        }

        /// <summary>
        /// Formats the string, but if params are empty, returns the original string.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string FormatSafely(this string input, params object[] args)
        {
            try
            {
                // With no arguments the input is returned untouched, so literal braces in it
                // survive without escaping.
                if (args == null || args.Count() == 0)
                {
                    return input;
                }
                return string.Format(CultureInfo.CurrentCulture, input, args);
            }
            catch (Exception exc)
            {
                // args may be null on this path too, so its length is guarded before logging.
                var argLength = args == null ? 0 : args.Length;
                log.Warn(exc, "An exception occurred formatting the string [{0}] with [{1}] arguments", input, argLength);
                // A malformed format or a placeholder index beyond args falls back to the
                // unformatted input instead of throwing.
                return input;
            }
        }

        /// <summary>
        /// Trims a substring from the left of a string
        /// </summary>
        /// <param name="target"></param>
        /// <param name="trimString"></param>
        /// <returns></returns>
        public static string TrimStart(this string target, string trimString)
        {
            var result = target;
            // Removes repeated occurrences, e.g. "aaab" trimmed by "a" gives "b". An empty
            // trimString matches forever and never ends the loop.
            while (result.StartsWith(trimString))
            {
                result = result.Substring(trimString.Length);
            }
            return result;
        }

        /// <summary>
        /// Trims a substring from the right of a string
        /// </summary>
        /// <param name="target"></param>
        /// <param name="trimString"></param>
        /// <returns></returns>
        public static string TrimEnd(this string target, string trimString)
        {
            var result = target;
            // Same repetition as TrimStart, e.g. "x--" trimmed by "-" gives "x".
            while (result.EndsWith(trimString))
            {
                result = result.Substring(0, result.Length - trimString.Length);
            }

            return result;
        }

        /// <summary>
        /// Replaces CRLF line breaks with the platform's new line.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string NormalizeNewLines(this string source)
        {
            // Null and empty are passed through unchanged rather than mapped to each other.
            if (String.IsNullOrEmpty(source)) return source;
            return source.Replace("\r\n", Environment.NewLine);
        }

        /// <summary>
        /// Converts a file size in bytes into Kb or Mb
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string AsFileSize(this string bytes)
        {
            long lBytes;
            // Non-numeric input is returned as given; below 1 MiB it is shown in Kb, e.g. 1536
            // gives "1.5 Kb" and 3145728 gives "3 Mb".
            if (long.TryParse(bytes, out lBytes))
            {
                //size is a string containing file size in Bytes
                if (lBytes >= (1024L*1024L))
                {
                    //show as mb
                    decimal mb = ((decimal)lBytes / (1024L * 1024L));
                    // Uses the current culture for the decimal separator, unlike FormatDate which
                    // is invariant.
                    return string.Format("{0:0.##} Mb", mb);
                }
                else
                {
                    //lets show in kb
                    decimal kb = Convert.ToDecimal(lBytes) / (1024);
                    return string.Format("{0:0.##} Kb", kb);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Trims the string before returning it (Returns a null if empty).
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string TrimOrNull(this string input)
        {
            // Null, empty or whitespace-only input all give null.
            return input.TrimOr(null);
        }

        /// <summary>
        /// Returns a trimmed string
        /// </summary>
        /// <param name="input"></param>
        /// <param name="blankValue">Value to return if the string is blank()</param>
        /// <returns></returns>
        public static string TrimOr(this string input, string blankValue)
        {
            string returnValue = blankValue;
            if (input != null)
            {
                string sTrimmed = input.Trim();
                if (sTrimmed.Length > 0)
                {
                    returnValue = sTrimmed;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Date format
        /// </summary>
        /// <param name="input"></param>
        /// <param name="userFormat"></param>
        /// <returns></returns>
        public static string FormatDate(this string input, string userFormat)
        {
            DateTime date;
            // Parsing uses the current culture, but output uses the invariant culture; unparseable
            // input, or a null input or format, yields an empty string.
            if (input != null && userFormat != null && DateTime.TryParse(input, out date))
            {
                try
                {
                    return date.ToString(userFormat, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    //it is possible to enter a bad format string (like 'z')
                    log.Error(string.Format("Failed to format date using user format [{0}]", userFormat));
                }
            }
            return string.Empty;
        }
    }
}
