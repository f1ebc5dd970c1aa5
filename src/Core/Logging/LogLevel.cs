/*
 * Log severities whose numeric values rise from Debug up to Fatal.
 */
namespace JalvaLix.Core.Logging
{
    public enum LogLevel
    {
        Debug = 30000,
        Info = 40000,
        Warn = 60000,
        Error = 70000,
        Fatal = 110000
    }
}
