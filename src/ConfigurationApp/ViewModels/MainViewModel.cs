/*
 * Coordinates the device connection with the shared editing models behind the main window.
 * Construction creates one DeviceInfo and one EditData, hands them to the tab view models, and
 * starts an unawaited connect that copies the device's values into both. The Reconnect, Write and
 * Reset commands call the device service and report through the dialog service. Write and Reset
 * are enabled only on the first two tabs, while connected and not mid-reset; Write also needs
 * EditData to have no errors. Tab changes, EditData error changes, the IsConnected flag and the
 * reset flag all re-query those two commands.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationApp.Models;
using ConfigurationApp.Services;
using ConfigurationApp.ViewModels.Tabs;

namespace ConfigurationApp.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable
{
    private readonly IDeviceService _deviceService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Status text for the user; the connect, reconnect and failure paths set it to fixed messages
    /// such as "Connected" or "Reset Failed".
    /// </summary>
    [ObservableProperty]
    private string connectionStatus = "Not Connected";

    public Models.Device.DeviceInfo DeviceInfo { get; }
    public EditData EditData { get; }

    [ObservableProperty]
    private int selectedTabIndex;

    public IdTabViewModel IdTabViewModel { get; }
    public AdvancedTabViewModel AdvancedTabViewModel { get; }
    public AboutTabViewModel AboutTabViewModel { get; }
    /// <summary>
    /// True only for tab indexes 0 and 1. It is computed, so OnSelectedTabIndexChanged raises its
    /// change notification by hand.
    /// </summary>
    public bool IsActionBarVisible => SelectedTabIndex == 0 || SelectedTabIndex == 1;

    /// <summary>
    /// Stays true for the whole reset, so Write and Reset stay disabled while the device is reset
    /// and reconnected; the attributes re-query both commands whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(WriteCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetCommand))]
    private bool isResetInProgress;

    /// <summary>
    /// Parameterless constructor used by MainWindow; it builds the concrete device and dialog
    /// services.
    /// </summary>
    public MainViewModel() : this(new DeviceService(), new DialogService()) { }

    /// <summary>
    /// The same service instances are also handed to AdvancedTabViewModel, so both view models talk
    /// to one device service.
    /// </summary>
    internal MainViewModel(IDeviceService deviceService, IDialogService dialogService)
    {
        _deviceService = deviceService;
        _dialogService = dialogService;

        DeviceInfo = new Models.Device.DeviceInfo();
        EditData = new EditData();
        // These subscriptions keep Write and Reset enablement current as validation errors and the
        // connection flag change.
        EditData.ErrorsChanged += OnEditDataErrorsChanged;
        DeviceInfo.PropertyChanged += OnDeviceInfoPropertyChanged;

        // Not awaited. The method runs only up to its first delay, so the tab view models below
        // are created before device values arrive. Its own try/catch reports failures, since
        // nothing observes the task.
        _ = InitializeDeviceInfoAsync();

        IdTabViewModel = new IdTabViewModel(EditData);
        AdvancedTabViewModel = new AdvancedTabViewModel(DeviceInfo, EditData, _deviceService, _dialogService);
        AboutTabViewModel = new AboutTabViewModel(DeviceInfo);
    }

    /// <summary>
    /// The commands depend on IsActionBarVisible, which depends on the tab index. A tab switch must
    /// therefore notify the computed property and re-query both commands.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        OnPropertyChanged(nameof(WriteCommand));
        OnPropertyChanged(nameof(ResetCommand));
        OnPropertyChanged(nameof(IsActionBarVisible));
        WriteCommand.NotifyCanExecuteChanged();
        ResetCommand.NotifyCanExecuteChanged();
    }

    private void OnEditDataErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
    {
        WriteCommand.NotifyCanExecuteChanged();
        ResetCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Only IsConnected affects CanWrite and CanReset, so other DeviceInfo changes are ignored.
    /// </summary>
    private void OnDeviceInfoPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Models.Device.DeviceInfo.IsConnected))
        {
            WriteCommand.NotifyCanExecuteChanged();
            ResetCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Copies field by field into the existing DeviceInfo instead of replacing it, because the tab
    /// view models hold references to this same instance. EditData then receives the editable
    /// subset.
    /// </summary>
    private void ApplyDeviceInfoToModels(Models.Device.DeviceInfo source)
    {
        DeviceInfo.ProductName = source.ProductName;
        DeviceInfo.SerialNumber = source.SerialNumber;
        DeviceInfo.FirmwareVersion = source.FirmwareVersion;
        DeviceInfo.UsageTime = source.UsageTime;
        DeviceInfo.DeviceId = source.DeviceId;
        DeviceInfo.DeviceName = source.DeviceName;
        DeviceInfo.IsConnected = source.IsConnected;
        DeviceInfo.EnableIdAddition = source.EnableIdAddition;
        DeviceInfo.SdiInputEqualizer = source.SdiInputEqualizer;
        DeviceInfo.Did = source.Did;
        DeviceInfo.Sdid = source.Sdid;
        
        // Clearing first stops repeated connects from adding another 16 rows each time.
        DeviceInfo.SignalCheckData.Clear();
        // Adds 16 rows, for 0x50 through 0x5F; for example, 0x50 is formatted as "50h / FCh". Each
        // row starts with no value.
        for (int i = 0x50; i <= 0x5F; i++)
        {
            string title = $"{i:X2}h / FCh";
            DeviceInfo.SignalCheckData.Add(new Models.SignalCheck.SignalCheckData(title, null));
        }

        // EditData's Id is seeded from DeviceId and its Name from DeviceName.
        EditData.Id = source.DeviceId;
        EditData.Did = source.Did;
        EditData.Sdid = source.Sdid;
        EditData.Name = source.DeviceName;
        EditData.EnableIdAddition = source.EnableIdAddition;
        EditData.SdiInputEqualizer = source.SdiInputEqualizer;
        
        EditData.IsValid();
    }

    /// <summary>
    /// Runs once from the constructor. A null result and a thrown exception give different status
    /// texts and messages.
    /// </summary>
    private async Task InitializeDeviceInfoAsync()
    {
        ConnectionStatus = "Initializing...";
        try
        {
            // The delay lets the constructor finish before the synchronous service call runs in
            // the continuation.
            await Task.Delay(100);
            var deviceInfo = _deviceService.ConnectAndGetDeviceInfo();
            if (deviceInfo != null)
            {
                ApplyDeviceInfoToModels(deviceInfo);
                ConnectionStatus = "Connected";
            }
            else
            {
                ConnectionStatus = "Connection Failed";
                await _dialogService.ShowInfoAsync("Error", "Failed to connect to device. Please check the device connection and try again.");
            }
        }
        catch (Exception ex)
        {
            ConnectionStatus = "Connection Error";
            await _dialogService.ShowInfoAsync("Error", 
                $"An error occurred during device initialization: {ex.Message}");
        }
    }

    /// <summary>
    /// Unlike the initial connect, this clears DeviceInfo first, so a failed reconnect leaves it
    /// cleared. Reset awaits this and then reads IsConnected to decide whether to write.
    /// </summary>
    [RelayCommand]
    private async Task Reconnect()
    {
        ConnectionStatus = "Reconnecting...";
        DeviceInfo.ClearDeviceInfo();

        try
        {
            await Task.Delay(200);

            var deviceInfo = _deviceService.ConnectAndGetDeviceInfo();
            if (deviceInfo != null)
            {
                ApplyDeviceInfoToModels(deviceInfo);
                ConnectionStatus = "Connected";
            }
            else
            {
                ConnectionStatus = "Reconnect Failed";
                await _dialogService.ShowInfoAsync("Error", "Failed to reconnect to device. Please check the device connection and try again.");
            }
        }
        catch (Exception ex)
        {
            ConnectionStatus = "Reconnect Error";
            await _dialogService.ShowInfoAsync("Error",
                $"An error occurred during reconnection: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads DID and SDID as bytes from EditData and writes them with the ID, name and two flags.
    /// Only success or an exception shows a message; a false result shows nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanWrite))]
    private async Task Write()
    {
        try
        {
            byte didByte = EditData.GetDidByte();
            byte sdidByte = EditData.GetSdidByte();
            
            bool success = await _deviceService.WriteDataAsync(
                didByte, sdidByte, 
                EditData.Id, EditData.Name, 
                EditData.EnableIdAddition, EditData.SdiInputEqualizer);
                
            if (success)
            {
                await _dialogService.ShowInfoAsync("Success", "Settings have been written successfully.");
            }
        }
        catch (Exception)
        {
            ConnectionStatus = "Write Failed";
            DeviceInfo.ClearDeviceInfo();
            await _dialogService.ShowInfoAsync("Error", "Failed to write to the device. Please check the device connection and try again.");
        }
    }

    /// <summary>
    /// For example, on tab index 2 this returns false even when connected with no errors, because
    /// the action bar is hidden.
    /// </summary>
    private bool CanWrite()
    {
        if (IsResetInProgress)
            return false;
        if (!IsActionBarVisible)
            return false;
        if (!DeviceInfo.IsConnected)
            return false;
        if (EditData.HasErrors)
            return false;
        return true;
    }

    /// <summary>
    /// After confirmation it factory resets, waits two seconds and reconnects. It then writes the
    /// serial number as the new ID, with an empty name.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReset))]
    private async Task Reset()
    {
        bool result = await _dialogService.ConfirmAsync(
            "Reset", "The current settings will be discarded.", "OK", "Cancel");
        
        if (!result) return;
        
        try
        {
            // Set inside the try so the finally always clears it, re-enabling the commands on
            // every exit after confirmation.
            IsResetInProgress = true;
            await _deviceService.FactoryReset();
            await Task.Delay(2000);
            // Reconnect catches its own exceptions and refreshes the models, so a failed reconnect
            // shows up here only as IsConnected being false.
            await Reconnect();
            
            bool written = false;
            if (DeviceInfo.IsConnected)
            {
                // The DID and SDID written back come from EditData, which Reconnect has just
                // filled from the device.
                string serialNumber = DeviceInfo.SerialNumber;
                EditData.Id = serialNumber;
                EditData.Name = string.Empty;
                
                byte didByte = EditData.GetDidByte();
                byte sdidByte = EditData.GetSdidByte();
                
                written = await _deviceService.WriteAncDataAsync(didByte, sdidByte, serialNumber, string.Empty);
            }
            
            // Success is shown only when the device came back and its ancillary data was written; a
            // failed reconnect has already shown its own error.
            if (written)
            {
                await _dialogService.ShowInfoAsync("Success", "Device has been reset to factory settings.");
            }
        }
        catch (Exception)
        {
            ConnectionStatus = "Reset Failed";
            DeviceInfo.ClearDeviceInfo();
            await _dialogService.ShowInfoAsync("Error", "Failed to reset the device. Please check the device connection and try again.");
        }
        finally
        {
            IsResetInProgress = false;
        }
    }

    /// <summary>
    /// Same checks as CanWrite, except that validation errors in EditData don't block a reset.
    /// </summary>
    private bool CanReset()
    {
        if (IsResetInProgress)
            return false;
        if (!IsActionBarVisible)
            return false;
        if (!DeviceInfo.IsConnected)
            return false;
        return true;
    }

    /// <summary>
    /// Releases the device service; the null-conditional call covers a null service passed to the
    /// internal constructor.
    /// </summary>
    public void Dispose()
    {
        _deviceService?.Release();
    }
}
