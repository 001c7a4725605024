/*
 * Application-level device operations. Connecting returns a DeviceInfo, which the signal check
 * then takes; writing settings and resetting run asynchronously.
 */
using System.Threading.Tasks;
using ConfigurationApp.Models.Device;

namespace ConfigurationApp.Services;

public interface IDeviceService
{
    DeviceInfo ConnectAndGetDeviceInfo();

    Task<bool> ExecuteSignalCheckAsync(DeviceInfo deviceInfo);

    Task<bool> WriteDataAsync(byte did, byte sdid, string deviceId, string deviceName, bool enableIdAddition, bool sdiInputEqualizer);
    
    Task<bool> WriteAncDataAsync(byte did, byte sdid, string deviceId, string deviceName);

    Task FactoryReset();

    // Release device resources.
    void Release();
}
