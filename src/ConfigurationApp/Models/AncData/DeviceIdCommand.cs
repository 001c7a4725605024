/*
 * Wraps a device ID string as a command whose payload is its ASCII bytes, validating it on
 * construction so that both direct callers and FromBytes reject bad input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigurationApp.Models.AncData;

public record DeviceIdCommand : Command {
    public string DeviceId { get; }
    
    public override byte Id => (byte)CommandId.DeviceId;
    public override IReadOnlyList<byte> Data => Encoding.ASCII.GetBytes(DeviceId);

    public DeviceIdCommand(string deviceId) {
        if (deviceId.Length > 16)
            throw new ArgumentException("Device ID must be 16 characters or fewer.", nameof(deviceId));
        
        if (!IsAscii(deviceId))
            throw new ArgumentException("Device ID must contain only ASCII characters.", nameof(deviceId));
        
        DeviceId = deviceId;
    }
    
    internal static DeviceIdCommand FromBytes(byte[] data) {
        return new DeviceIdCommand(Encoding.ASCII.GetString(data));
    }
    
    private static bool IsAscii(string str) {
        // Accepts only printable ASCII, 0x20 to 0x7E, so tabs and other control characters fail;
        // an empty string passes.
        return str.All(c => c >= 0x20 && c <= 0x7E);
    }
}
