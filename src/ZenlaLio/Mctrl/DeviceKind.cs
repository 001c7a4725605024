/*
 * Bit-flag device kinds for device enumeration; only one kind is defined.
 */
using System;

namespace ZenlaLio.Mctrl
{
    [Flags]
    public enum DeviceKind
    {
        SignalConverterAdapter = 0x0080,
    }
}
