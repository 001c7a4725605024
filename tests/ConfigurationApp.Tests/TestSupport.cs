using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ConfigurationApp.Services;
using ConfigurationApp.ViewModels;
using ZenlaLio;
using ZenlaLio.Mctrl;

namespace ConfigurationApp.Tests;

/// <summary>
/// Records the titles of the dialogs shown, since WPF message boxes cannot open here, and answers
/// the confirm with Accept.
/// </summary>
sealed class RecordingDialogs : IDialogService
{
    public List<string> Shown { get; } = [];
    public bool Accept { get; set; }

    public Task ShowInfoAsync(string title, string message)
    {
        Shown.Add(title);
        return Task.CompletedTask;
    }

    public Task<bool> ConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel")
    {
        Shown.Add(title);
        return Task.FromResult(Accept);
    }
}

/// <summary>
/// Keeps each line that Mctrl logs.
/// </summary>
sealed class LoggedLines : List<string>, IELogger
{
    public void Log(LogLevel level, string format, params object[] args) => Add(string.Format(format, args));
}

/// <summary>
/// Passes every call on to the stand-in through Mctrl, but for the calls listed in Faults: for
/// that unit's serial and usage, EmGetFixedData reports the usage unsupported, and
/// GetFeatureArray or SetFeatureArray throws MctrlException.
/// </summary>
sealed class FaultyMctrl : IMctrl
{
    public List<(string Serial, CommandUsage Usage, string Call)> Faults { get; } = [];

    public int FindEx(DeviceKind kinds) => Mctrl.Default.FindEx(kinds);

    public void ReleaseEx(DeviceKind kinds) => Mctrl.Default.ReleaseEx(kinds);

    public Handle RetrieveEx(DeviceKind kinds, int index) => Mctrl.Default.RetrieveEx(kinds, index);

    public CommandProperty EmGetFixedData(Handle handle, CommandUsage usage)
    {
        var property = Mctrl.Default.EmGetFixedData(handle, usage);
        return property with { Unsupported = property.Unsupported || Fails(handle, usage, nameof(EmGetFixedData)) };
    }

    public byte[] GetFeatureArray(Handle handle, CommandUsage usage) =>
        Fails(handle, usage, nameof(GetFeatureArray)) ? throw Failure() : Mctrl.Default.GetFeatureArray(handle, usage);

    public void SetFeatureArray(Handle handle, CommandUsage usage, byte[] data)
    {
        if (Fails(handle, usage, nameof(SetFeatureArray)))
            throw Failure();
        Mctrl.Default.SetFeatureArray(handle, usage, data);
    }

    private bool Fails(Handle handle, CommandUsage usage, string call) =>
        Faults.Contains((Encoding.ASCII.GetString(Mctrl.Default.GetFeatureArray(handle, Units.SerialUsage), 0, 8), usage, call));

    private static MctrlException Failure() => new("Faulty", EmError.EM_ERROR_SYSTEM_ERROR);
}

/// <summary>
/// The stand-in's units: each call attaches fresh serials, so tests never share a unit.
/// </summary>
static class Units
{
    public const DeviceKind Kind = DeviceKind.SignalConverterAdapter;
    public static readonly CommandUsage SerialUsage = new(0xFF00, 0x0035);
    public static readonly CommandUsage AncDataUsage = new(0xFF15, 0x0001);

    private static int next;

    /// <summary>
    /// Attaches count new units, listed largest serial first; returns their serials in rising order.
    /// </summary>
    public static string[] Attach(int count)
    {
        var serials = Enumerable.Range(0, count).Select(_ => $"T{++next:D7}").ToArray();
        Environment.SetEnvironmentVariable("MCTRL_STUB_SERIALS", string.Join(",", serials.Reverse()));
        return serials;
    }

    /// <summary>
    /// The first attached unit, found and opened as DeviceService does.
    /// </summary>
    public static Device OpenFirst()
    {
        Mctrl.Default.FindEx(Kind);
        return new Device(Mctrl.Default.RetrieveEx(Kind, 0), Mctrl.Default);
    }

    /// <summary>
    /// Builds the main view model as the window does, and waits until its connection at start ends.
    /// </summary>
    public static async Task<MainViewModel> ConnectAsync(RecordingDialogs dialogs, IMctrl? mctrl = null)
    {
        var service = mctrl is null ? new DeviceService() : new DeviceService(mctrl, (h, m) => new Device(h, m));
        var viewModel = new MainViewModel(service, dialogs);
        for (var i = 0; i < 500 && viewModel.ConnectionStatus.EndsWith("..."); i++)
        {
            await Task.Delay(20);
        }
        return viewModel;
    }
}
