/*
 * Backs the advanced tab by keeping a DID/SDID picker in step with two shared objects: the signal
 * check results in DeviceInfo and the DID and SDID strings in EditData. Changes to the result
 * collection, or to EditData's DID or SDID, rebuild the option list. Choosing an option writes its
 * two halves back into EditData. Two flags break the resulting loops: one holds off rebuilds while
 * a signal check fills the collection, the other while a chosen option is written back. The signal
 * check command is enabled only while DeviceInfo reports a connection.
 */
using ConfigurationApp.Models;
using ConfigurationApp.Models.Device;
using ConfigurationApp.Models.SignalCheck;
using ConfigurationApp.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace ConfigurationApp.ViewModels.Tabs;

public partial class AdvancedTabViewModel : ObservableObject
{
    private const string DefaultDidOption = "5Fh / FCh";

    private readonly DeviceInfo _deviceInfo;
    private readonly EditData _editData;
    private readonly IDeviceService _deviceService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Set for the whole SignalCheck run so that each item added to or cleared from the results
    /// does not rebuild the list; SignalCheck's finally block then rebuilds it once.
    /// </summary>
    private bool _suppressDidOptionUpdate;
    /// <summary>
    /// While a chosen option is written back to EditData, its DID and SDID edits don't rebuild
    /// DidSelectOptions, so a half-written pair can't reselect another option.
    /// </summary>
    private bool _writingSelectedDidOption;

    public EditData EditData => _editData;

    /// <summary>
    /// サインチェックが完了しているかどうか
    /// </summary>
    [ObservableProperty]
    private bool isSignalCheckCompleted;

    /// <summary>
    /// サインチェック結果のコレクション
    /// </summary>
    public ObservableCollection<SignalCheckData> SignalCheckResults => _deviceInfo.SignalCheckData;

    /// <summary>
    /// DID/SDID選択リスト
    /// </summary>
    public ObservableCollection<string> DidSelectOptions { get; } = new();

    /// <summary>
    /// DID/SDID選択項目の選択中値
    /// </summary>
    [ObservableProperty]
    private string? selectedDidOption;

    public AdvancedTabViewModel(
        DeviceInfo deviceInfo,
        EditData editData,
        IDeviceService deviceService,
        IDialogService dialogService)
    {
        _deviceInfo = deviceInfo;
        _editData = editData;
        _deviceService = deviceService;
        _dialogService = dialogService;

        // Seeded here because the collection handler fires only on later changes.
        IsSignalCheckCompleted = _deviceInfo.SignalCheckData.Count > 0;

        _deviceInfo.PropertyChanged += OnDeviceInfoChanged;
        _deviceInfo.SignalCheckData.CollectionChanged += OnSignalCheckDataChanged;
        _editData.PropertyChanged += OnEditDataChanged;

        UpdateDidSelectOptions();
        SignalCheckCommand.NotifyCanExecuteChanged();
    }

    private void OnEditDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only DID and SDID edits matter, since the selection logic compares against those two
        // values.
        if (!_writingSelectedDidOption && e.PropertyName is nameof(EditData.Did) or nameof(EditData.Sdid))
        {
            UpdateDidSelectOptions();
        }
    }

    private void OnDeviceInfoChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DeviceInfo.IsConnected))
        {
            SignalCheckCommand.NotifyCanExecuteChanged();
        }
    }

    private void OnSignalCheckDataChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!_suppressDidOptionUpdate)
        {
            UpdateDidSelectOptions();
        }

        // Runs even while rebuilds are suppressed, so the completed flag follows every add and
        // clear.
        IsSignalCheckCompleted = _deviceInfo.SignalCheckData.Count > 0;
    }

    private void UpdateDidSelectOptions()
    {
        if (_deviceInfo.SignalCheckData.Count == 0)
        {
            DidSelectOptions.Clear();
            SelectedDidOption = null;
            return;
        }

        DidSelectOptions.Clear();

        foreach (var data in _deviceInfo.SignalCheckData)
        {
            // Several results can share a DID/SDID string. Only the first keeps a slot, so options
            // keep the order of first appearance.
            if (!DidSelectOptions.Contains(data.DidSdid))
            {
                DidSelectOptions.Add(data.DidSdid);
            }
        }

        var currentDidSdid = _editData.GetFormattedDidSdid();
        // Selection order: the pair already in EditData if its DID is 50h to 5Fh, its SDID is FCh
        // and it is in the list; otherwise the default option if present; otherwise the first
        // option. E.g. 52h with FCh in the list stays selected, while 60h with FCh falls through
        // to the default.
        if (TryGetDidSdidFromEdit(out var did, out var sdid)
            && did is >= 0x50 and <= 0x5F
            && sdid == 0xFC
            && DidSelectOptions.Contains(currentDidSdid))
        {
            SelectedDidOption = currentDidSdid;
            return;
        }

        if (DidSelectOptions.Contains(DefaultDidOption))
        {
            SelectedDidOption = DefaultDidOption;
            return;
        }

        SelectedDidOption = DidSelectOptions.Count > 0 ? DidSelectOptions[0] : null;
    }

    private bool TryGetDidSdidFromEdit(out byte did, out byte sdid)
    {
        did = 0;
        sdid = 0;

        try
        {
            did = _editData.GetDidByte();
            sdid = _editData.GetSdidByte();
            return true;
        }
        catch
        {
            // Any parse failure leaves both outputs at zero and returns false, so the range check
            // fails and selection falls back to the default.
            return false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanSignalCheck))]
    private async Task SignalCheck()
    {
        _suppressDidOptionUpdate = true;

        try
        {
            var success = await _deviceService.ExecuteSignalCheckAsync(_deviceInfo);
            if (!success)
            {
                // Clearing partial results on failure drops the completed flag back to false.
                _deviceInfo.SignalCheckData.Clear();
                await _dialogService.ShowInfoAsync("Error", "Failed to execute signal check. Please check the device connection and try again.");
            }
        }
        catch (Exception ex)
        {
            _deviceInfo.SignalCheckData.Clear();
            await _dialogService.ShowInfoAsync("Error", $"An error occurred during signal check: {ex.Message}");
        }
        finally
        {
            _suppressDidOptionUpdate = false;
            // Clears the flag before rebuilding, so both this single rebuild and later collection
            // changes update the list.
            UpdateDidSelectOptions();
        }
    }

    private bool CanSignalCheck()
    {
        return _deviceInfo.IsConnected;
    }

    /// <summary>
    /// SelectedDidOptionプロパティ変更時の処理
    /// </summary>
    partial void OnSelectedDidOptionChanged(string? value)
    {
        // Skipping a value equal to EditData's current pair keeps a rebuild that reselects the
        // same option from rewriting DID and SDID.
        if (value is null || value == _editData.GetFormattedDidSdid())
        {
            return;
        }

        // Only text of the form DID / SDID is applied; e.g. "5Fh / FCh" sets Did to "5Fh" and Sdid
        // to "FCh" after trimming, while text with no slash or more than one changes nothing.
        var parts = value.Split('/');
        if (parts.Length == 2)
        {
            _writingSelectedDidOption = true;
            _editData.Did = parts[0].Trim();
            _editData.Sdid = parts[1].Trim();
            _writingSelectedDidOption = false;
        }
    }
}
