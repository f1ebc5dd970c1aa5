/*
 * Exposes SystemInfo plus operating system and application version strings.
 */
namespace JalvaLix.Core.ApplicationServices
{
    using Domain;

    public interface ISystemInfoProvider
    {
        SystemInfo SystemInfo { get; }
        string GetOperatingSystemInfo();
        string GetApplicationVersion();
    }
}
