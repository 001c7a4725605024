/*
 * Holds the connected device's displayed state as observable properties and resets it to defaults
 * when cleared.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigurationApp.Models.Device;

public partial class DeviceInfo : ObservableObject
{
    /// <summary>
    /// Each annotated field makes the toolkit generate a PascalCase property that raises change
    /// notifications; code should set those properties, not the fields.
    /// </summary>
    [ObservableProperty] private string productName = "";
    [ObservableProperty] private string serialNumber = "";
    [ObservableProperty] private string firmwareVersion = "";
    [ObservableProperty] private string usageTime = "";
    [ObservableProperty] private string deviceId = "";
    [ObservableProperty] private string deviceName = "";
    
    [ObservableProperty] private bool isConnected;

    [ObservableProperty] private bool enableIdAddition = true;
    
    [ObservableProperty] private bool sdiInputEqualizer = true;
    
    [ObservableProperty] private string did = "";
    
    [ObservableProperty] private string sdid = "";

    [ObservableProperty] private ObservableCollection<SignalCheck.SignalCheckData> signalCheckData = [];

    public void ClearDeviceInfo() {
        ProductName = "";
        SerialNumber = "";
        FirmwareVersion = "";
        UsageTime = "";
        DeviceId = "";
        DeviceName = "";
        
        IsConnected = false;

        // Reset to true, matching the initializers, not false like IsConnected.
        EnableIdAddition = true;
        SdiInputEqualizer = true;
        Did = "";
        Sdid = "";
        
        // Cleared in place, not replaced, so views bound to this collection instance see the
        // removals.
        SignalCheckData.Clear();
    }
}
