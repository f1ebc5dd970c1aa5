/*
 * Declares one asynchronous operation that adds a device from an AddDeviceDeepLink.
 */
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IAppsAndDevicesService
    {
        Task AddDevice(AddDeviceDeepLink addDeviceDeepLink);
    }
}
