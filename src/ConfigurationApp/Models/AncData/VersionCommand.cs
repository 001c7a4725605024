/*
 * Wraps a four-character printable ASCII version string as a command; Default uses "0001".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigurationApp.Models.AncData;

public record VersionCommand : Command {
    public static VersionCommand Default { get; } = new("0001");
    
    public string Version { get; }
    public override byte Id => (byte)CommandId.Version;
    public override IReadOnlyList<byte> Data => Encoding.ASCII.GetBytes(Version);

    public VersionCommand(string version) {
        // Length is checked before content, so "1.2" fails on length and "00\t1" fails on the
        // printable range.
        if (version.Length != 4)
            throw new ArgumentException("Version must be exactly 4 characters.", nameof(version));

        if (!IsAscii(version))
            throw new ArgumentException("Version must contain only ASCII characters.", nameof(version));

        Version = version;
    }

    /// <summary>
    /// Unlike the other string commands, this FromBytes is public; invalid payloads still throw
    /// from the constructor.
    /// </summary>
    public static VersionCommand FromBytes(byte[] data) {
        return new VersionCommand(Encoding.ASCII.GetString(data));
    }
    
    private static bool IsAscii(string str) {
        return str.All(c => c >= 0x20 && c <= 0x7E);
    }
}
