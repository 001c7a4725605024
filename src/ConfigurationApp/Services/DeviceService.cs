using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ConfigurationApp.Models.AncData;
using ConfigurationApp.Models.Device;
using ConfigurationApp.Models.SignalCheck;
using ZenlaLio.Mctrl;

namespace ConfigurationApp.Services
{
    /// <summary>
    /// Device communication service implementation
    /// </summary>
    public class DeviceService : IDeviceService
    {
        private readonly IMctrl _mctrl;
        private readonly Func<Handle, IMctrl, IDevice> _deviceFactory;
        private IDevice? _currentDevice;

        /// <summary>
        /// Constructor for dependency injection
        /// </summary>
        public DeviceService() : this(Mctrl.Default, (handle, mctrl) => new Device(handle, mctrl))
        {
        }

        /// <summary>
        /// Constructor for testing with mock dependencies
        /// </summary>
        /// <param name="mctrl">Mctrl instance or mock</param>
        /// <param name="deviceFactory">Device factory function or mock</param>
        public DeviceService(IMctrl mctrl, Func<Handle, IMctrl, IDevice> deviceFactory)
        {
            _mctrl = mctrl ?? throw new ArgumentNullException(nameof(mctrl));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
        }

        /// <summary>
        /// Search and automatically access a device resource. Also retrieves device information.
        /// </summary>
        /// <returns>Device information, null if not found</returns>
        public DeviceInfo? ConnectAndGetDeviceInfo()
        {
            try
            {
                // Release any existing device before connecting to new ones
                Release();

                // FindEx returns how many adapters are attached; zero or a negative count means
                // nothing can be connected, so the method returns null before any handle is
                // retrieved.
                var deviceCount = _mctrl.FindEx(DeviceKind.SignalConverterAdapter);
                if (deviceCount <= 0)
                {
                    return null;
                }

                // Collect all valid CXS-ID-01 devices
                var validDevices = new List<(string ProductName, string SerialNumber, Handle Handle)>();

                // Each index is probed on its own so a single unit that fails or is not a
                // supported model does not stop the rest from being listed.
                for (int i = 0; i < deviceCount; i++)
                {
                    try
                    {
                        // A second handle is built from this same index later for the chosen unit,
                        // so handles must stay valid until Release is called.
                        var handle = _mctrl.RetrieveEx(DeviceKind.SignalConverterAdapter, i);
                        var device = _deviceFactory(handle, _mctrl);

                        // Check if it's CXS-ID-01
                        if (!device.IsSupported())
                        {
                            // Units the device reports as unsupported are skipped and never shown
                            // as a connection choice.
                            continue;
                        }
                        var (serial, product) = device.GetSerialAndProduct();
                        validDevices.Add((product, serial, handle));
                    }
                    catch (MctrlException)
                    {
                        // Continue to next device on failure
                    }
                    catch (UnsupportedCommandException)
                    {
                        // Continue to next device on failure
                    }
                    catch (Exception)
                    {
                        // Continue to next device on failure
                    }
                }

                // Units were found, but none was supported or readable, so the result is the same
                // as when nothing is attached.
                if (validDevices.Count == 0)
                {
                    return null;
                }

                // Connect to device with smallest serial value
                var selectedDevice = validDevices.OrderBy(d => d.SerialNumber).First();
                
                // From here on any failure clears _currentDevice, so a half-connected unit never
                // stays selected.
                try
                {
                    // A new device object is built from the stored handle instead of reusing the
                    // probe object from the loop.
                    _currentDevice = _deviceFactory(selectedDevice.Handle, _mctrl);

                    // Get usage time
                    var usageTime = _currentDevice.GetUsageTime();

                    // Get firmware version
                    var firmwareVersion = GetCombinedFirmwareVersion(_currentDevice);

                    // Initialize with metadata as fallback
                    string actualDeviceId = selectedDevice.SerialNumber;
                    string actualDeviceName = string.Empty;
                    // These DID/SDID values are shown only when the ancillary data cannot be read
                    // from the unit.
                    var did = (byte)0x5F;
                    var sdid = (byte)0xFC;

                    // Get actual device ID and name from device using IDevice interface
                    try
                    {
                        // When the ancillary data is read successfully, its DeviceId replaces the
                        // serial number, and it may be empty if no DeviceIdCommand is present.
                        var ancData = _currentDevice.GetSdiAncDidData();
                        
                        // Extract DeviceId and DeviceName from UserDataWords
                        actualDeviceId = ExtractDeviceId(ancData.UserDataWords);
                        actualDeviceName = ExtractDeviceName(ancData.UserDataWords);
                        did = ancData.TargetDID;
                        sdid = ancData.TargetSDID;
                    }
                    catch (Exception)
                    {
                        // Fallback to metadata if device retrieval fails
                        // actualDeviceId remains as SerialNumber
                        // actualDeviceName remains as empty
                    }

                    // Get EnableIdAddition setting
                    bool enableIdAddition = true; // Default value
                    // Each setting is read on its own, so if one read fails only that value falls
                    // back to true and the rest of the connection still succeeds.
                    try
                    {
                        enableIdAddition = _currentDevice.GetSdiAncDidEnable();
                    }
                    catch (Exception)
                    {
                        // Use default value if device retrieval fails
                    }

                    var sdiInputEqualizer = true;
                    try
                    {
                        sdiInputEqualizer = _currentDevice.GetSdiInputEqualizer();
                    }
                    catch (Exception)
                    {
                        // Use default value if device retrieval fails
                    }

                    // DID and SDID are formatted as two hex digits plus "h", for example 0x5F
                    // becomes "5Fh". This matches the suffix that EditData strips before parsing.
                    return new DeviceInfo
                    {
                        ProductName = selectedDevice.ProductName,
                        SerialNumber = selectedDevice.SerialNumber,
                        FirmwareVersion = firmwareVersion,
                        UsageTime = FormatUsageTime(usageTime),
                        DeviceId = actualDeviceId,
                        DeviceName = actualDeviceName,
                        IsConnected = true,
                        EnableIdAddition = enableIdAddition,
                        SdiInputEqualizer = sdiInputEqualizer,
                        Did = $"{did:X2}h",
                        Sdid = $"{sdid:X2}h"
                    };
                }
                catch (MctrlException)
                {
                    // Connection or information retrieval failed
                    _currentDevice = null;
                    return null;
                }
                catch (Exception)
                {
                    // Connection or information retrieval failed
                    _currentDevice = null;
                    return null;
                }
            }
            catch (Exception)
            {
                // Any failure outside the selected-device block, such as in FindEx or Release, is
                // reported as "no device" instead of being thrown.
                return null;
            }
        }

        /// <summary>
        /// Execute signal check
        /// </summary>
        /// <param name="deviceInfo">Device information</param>
        /// <returns>Task representing the async operation</returns>
        public async Task<bool> ExecuteSignalCheckAsync(DeviceInfo deviceInfo)
        {
            // No exception is thrown here; callers only get false when no device is connected.
            if (_currentDevice == null)
            {
                return false;
            }

            try
            {
                // The list is cleared on the calling thread before the check starts, so the old
                // results disappear even if the check fails.
                deviceInfo.SignalCheckData.Clear();

                var signalCheckDataList = new List<SignalCheckData>();

                await Task.Run(() =>
                {
                    try
                    {
                        // The check covers 16 consecutive DIDs starting at 50h, so 50h through
                        // 5Fh, all with SDID FCh.
                        byte initialDid = 0x50;
                        byte sdid = 0xFC;

                        SdiCurrentAncCheckData result = _currentDevice.CheckSdiCurrentAnc(initialDid, sdid);

                        // If the result is missing or empty, 16 rows are still produced with null
                        // data, so the grid always shows every slot.
                        if (result == null || result.DataCount == null || result.DataCount.Length == 0)
                        {
                            for (int i = 0; i < 16; i++)
                            {
                                var did = (byte)(initialDid + i);
                                var didSdid = $"{did:X2}h / {sdid:X2}h";
                                signalCheckDataList.Add(new SignalCheckData
                                {
                                    DidSdid = didSdid,
                                    Data = null
                                });
                            }
                        }
                        else
                        {
                            // Only as many rows as the device returned are added, up to 16, so a
                            // short DataCount array gives fewer rows.
                            for (int i = 0; i < 16 && i < result.DataCount.Length; i++)
                            {
                                var did = (byte)(initialDid + i);
                                var usage = result.DataCount[i];
                                var didSdid = $"{did:X2}h / {sdid:X2}h";
                                signalCheckDataList.Add(new SignalCheckData
                                {
                                    DidSdid = didSdid,
                                    Data = usage
                                });
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });

                // Add to UI thread
                if (System.Windows.Application.Current?.Dispatcher != null)
                {
                    // The rows are added on the UI thread because the collection is probably bound
                    // to the view. The list built on the worker thread is only read here, after
                    // the task has finished.
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        foreach (var data in signalCheckDataList)
                        {
                            deviceInfo.SignalCheckData.Add(data);
                        }
                    });
                }
                else
                {
                    // Fallback if Dispatcher is not available
                    foreach (var data in signalCheckDataList)
                    {
                        deviceInfo.SignalCheckData.Add(data);
                    }
                }

                return true;
            }
            catch (MctrlException)
            {
                // Signal check failed
                return false;
            }
            catch (Exception)
            {
                // Signal check failed
                return false;
            }
        }

        /// <summary>
        /// Execute writing
        /// </summary>
        /// <param name="did">DID value</param>
        /// <param name="sdid">SDID value</param>
        /// <param name="deviceId">Device ID</param>
        /// <param name="deviceName">Device name</param>
        /// <param name="enableIdAddition">EnableIdAddition setting</param>
        /// <param name="sdiInputEqualizer">SdiInputEqualizer setting</param>
        /// <returns>Task representing the async operation</returns>
        public async Task<bool> WriteDataAsync(byte did, byte sdid, string deviceId, string deviceName, bool enableIdAddition, bool sdiInputEqualizer)
        {
            if (_currentDevice == null)
            {
                throw new InvalidOperationException("No device connected");
            }

            // This check applies only to a null or empty ID. Format and length rules are enforced
            // by EditData.ValidateDeviceId.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("Device ID is required", nameof(deviceId));
            }

            try
            {
                await Task.Run(() =>
                {
                    // Order: the ancillary payload is written first and then the two settings. If
                    // a later call fails, the earlier writes stay on the unit.
                    WriteAncDataToDevice(did, sdid, deviceId, deviceName);
                    _currentDevice.SetSdiAncDidEnable(enableIdAddition);
                    _currentDevice.SetSdiInputEqualizer(sdiInputEqualizer);
                });

                return true;
            }
            catch (MctrlException ex)
            {
                // Device communication error
                throw new Exception($"Device communication error: {ex.Detail}", ex);
            }
            catch (Exception)
            {
                // Other errors
                throw;
            }
        }

        /// <summary>
        /// Execute ANC write
        /// </summary>
        /// <param name="did">DID value</param>
        /// <param name="sdid">SDID value</param>
        /// <param name="deviceId">Device ID</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Task representing the async operation</returns>
        public async Task<bool> WriteAncDataAsync(byte did, byte sdid, string deviceId, string deviceName)
        {
            if (_currentDevice == null)
            {
                throw new InvalidOperationException("No device connected");
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("Device ID is required", nameof(deviceId));
            }

            try
            {
                await Task.Run(() =>
                {
                    WriteAncDataToDevice(did, sdid, deviceId, deviceName);
                });

                return true;
            }
            catch (MctrlException ex)
            {
                // Device communication error
                throw new Exception($"Device communication error: {ex.Detail}", ex);
            }
            catch (Exception)
            {
                // Other errors
                throw;
            }
        }

        /// <summary>
        /// Common method for writing ANC data to device
        /// </summary>
        /// <param name="did">DID value</param>
        /// <param name="sdid">SDID value</param>
        /// <param name="deviceId">Device ID</param>
        /// <param name="deviceName">Device name</param>
        private void WriteAncDataToDevice(byte did, byte sdid, string deviceId, string deviceName)
        {
            // The payload order is magic word, version, product name, serial, ID, then name. The
            // product name is fixed and does not come from the unit.
            var commands = new List<Command>
            {
                MagicWordCommand.Default,
                VersionCommand.Default,
                new ProductNameCommand("CXS-ID-01"),
            };

            // The serial number is read from the unit again on every write instead of using the
            // value cached at connect time.
            var serial = _currentDevice.GetSerialAndProduct().serial;
            commands.Add(new SerialNumberCommand(serial));

            commands.Add(new DeviceIdCommand(deviceId));
            commands.Add(new DeviceNameCommand(deviceName));

            var userDataWords = new UserDataWords(commands);

            var ancData = new SdiAncDidData(did, sdid, userDataWords);

            _currentDevice.SetSdiAncDidData(ancData);
        }

        /// <summary>
        /// Execute factory reset
        /// </summary>
        /// <returns>Task representing the async operation</returns>
        public async Task FactoryReset()
        {
            if (_currentDevice == null)
            {
                throw new InvalidOperationException("No device connected");
            }

            try
            {
                await Task.Run(() =>
                {
                    _currentDevice.FactoryReset();
                });
            }
            catch (MctrlException ex)
            {
                // Device communication error
                throw new Exception($"Device communication error: {ex.Detail}", ex);
            }
            catch (Exception)
            {
                // Other errors
                throw;
            }
        }

        /// <summary>
        /// Format usage time for display
        /// </summary>
        /// <param name="usageTime">Usage time</param>
        /// <returns>Formatted string</returns>
        private static string FormatUsageTime(TimeSpan usageTime)
        {
            // Hours are truncated and seconds are dropped. For example 50h30m45s gives "50h30m",
            // and 3h00m59s gives "3h".
            var hours = (int)usageTime.TotalHours;
            var minutes = usageTime.Minutes;
            
            if (minutes > 0)
            {
                return $"{hours}h{minutes:D2}m";
            }
            else
            {
                return $"{hours}h";
            }
        }

        /// <summary>
        /// Get combined firmware version string
        /// </summary>
        /// <param name="device">IDevice instance</param>
        /// <returns>Combined firmware version in format "MainVersion-SubVersion"</returns>
        private static string GetCombinedFirmwareVersion(IDevice device)
        {
            // The sub version is read before the main version, but the result always puts main
            // first, for example "1.2-3".
            var subVersion = device.GetFirmwareVersion(FirmwareVersionKind.Sub);
            var mainVersion = device.GetFirmwareVersion(FirmwareVersionKind.Main);
            return $"{mainVersion}-{subVersion}";
        }

        /// <summary>
        /// Extract DeviceId from UserDataWords
        /// </summary>
        /// <param name="userDataWords">UserDataWords to search</param>
        /// <returns>DeviceId string, or empty if not found</returns>
        private static string ExtractDeviceId(UserDataWords userDataWords)
        {
            // Only the first DeviceIdCommand is used; if there is none, the result is an empty
            // string.
            var deviceIdCommand = userDataWords.Commands.OfType<DeviceIdCommand>().FirstOrDefault();
            return deviceIdCommand?.DeviceId ?? string.Empty;
        }

        /// <summary>
        /// Extract DeviceName from UserDataWords
        /// </summary>
        /// <param name="userDataWords">UserDataWords to search</param>
        /// <returns>DeviceName string, or empty if not found</returns>
        private static string ExtractDeviceName(UserDataWords userDataWords)
        {
            var deviceNameCommand = userDataWords.Commands.OfType<DeviceNameCommand>().FirstOrDefault();
            return deviceNameCommand?.DeviceName ?? string.Empty;
        }

        /// <summary>
        /// Release the current device connection
        /// </summary>
        public void Release()
        {
            try
            {
                // The reference is cleared before ReleaseEx, so the service counts as disconnected
                // even if the release call throws.
                _currentDevice = null;
                _mctrl.ReleaseEx(DeviceKind.SignalConverterAdapter);
            }
            catch (MctrlException)
            {
                // Release processing, ignore errors
            }
            catch (Exception)
            {
                // Release processing, ignore errors
            }
        }
    }
}
