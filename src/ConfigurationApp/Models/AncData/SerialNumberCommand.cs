/*
 * Wraps a serial number as a command whose payload is its ASCII text; unlike the name commands,
 * its length is fixed rather than capped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigurationApp.Models.AncData;

public record SerialNumberCommand : Command {
    public string Serial { get; }
    
    public override byte Id => (byte)CommandId.SerialNumber;
    public override IReadOnlyList<byte> Data => Encoding.ASCII.GetBytes(Serial);

    public SerialNumberCommand(string serial) {
        // Exactly 8 characters, so a 7- or 9-byte payload from FromBytes throws ArgumentException
        // rather than producing a partial serial.
        if (serial.Length != 8)
            throw new ArgumentException("Serial number must be exactly 8 characters long.", nameof(serial));
        if (!IsAscii(serial))
            throw new ArgumentException("Serial number must contain only ASCII characters.", nameof(serial));
        Serial = serial;
    }
    
    internal static SerialNumberCommand FromBytes(byte[] data) {
        return new SerialNumberCommand(Encoding.ASCII.GetString(data));
    }
    
    private static bool IsAscii(string str) {
        return str.All(c => c >= 0x20 && c <= 0x7E);
    }
}
