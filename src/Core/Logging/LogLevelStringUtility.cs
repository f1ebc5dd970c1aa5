/*
 * Gives a LogLevel's enum name in upper case, so Warn becomes "WARN".
 */
using System;

namespace JalvaLix.Core.Logging
{
	public static class LogLevelStringUtility
	{
		public static string AsString(this LogLevel logLevel)
		{
			return logLevel.ToString().ToUpper();
		}
	}
}
