/*
 * Operations on one opened device, identified by its Handle: identity, usage and firmware queries,
 * factory reset, and reading and writing SDI ancillary-data and input-equalizer settings.
 */
using System;
using ZenlaLio.Mctrl;

namespace ConfigurationApp.Services;

public interface IDevice
{
    Handle Handle { get; }

    bool IsSupported();
    (string serial, string product) GetSerialAndProduct();
    TimeSpan GetUsageTime();
    /// <summary>
    /// When no argument is given, the query targets FirmwareVersionKind.Main.
    /// </summary>
    string GetFirmwareVersion(ushort deviceType = FirmwareVersionKind.Main);
    void FactoryReset();
    SdiAncDidData GetSdiAncDidData();
    void SetSdiAncDidData(SdiAncDidData data);
    bool GetSdiAncDidEnable();
    void SetSdiAncDidEnable(bool enable);
    SdiCurrentAncCheckData CheckSdiCurrentAnc(byte TargetDID, byte TargetSDID);
    bool GetSdiInputEqualizer();
    void SetSdiInputEqualizer(bool enabled);
}
