namespace ConfigurationApp.Services;

/// <summary>
/// Device types passed to IDevice.GetFirmwareVersion; Main is that method's default.
/// </summary>
public static class FirmwareVersionKind
{
    public const ushort Main = 0x0100;
    public const ushort Sub = 0x0200;
}
