/*
 * Static access point for loggers; LogFactory must be set before GetLogger, which calls it
 * directly.
 */
using System;

namespace JalvaLix.Core.Logging
{
    public class LogManager
    {
        public LogManager() { }

        public static ILogFactory LogFactory { get; set; }

        public static ILog GetLogger(Type type)
        {
            return LogFactory.GetLogger(type);
        }
    }
}
