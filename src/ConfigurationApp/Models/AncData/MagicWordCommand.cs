/*
 * Holds a fixed eight-byte payload; FromBytes ignores the received data and returns the shared
 * Default, so any payload under this id parses identically.
 */
using System.Collections.Generic;

namespace ConfigurationApp.Models.AncData;

public record MagicWordCommand : Command {
    public static MagicWordCommand Default { get; } = new();

    public override byte Id => (byte)CommandId.MagicWord;
    public override IReadOnlyList<byte> Data => MagicWordData;

    private static readonly byte[] MagicWordData = "E-AUXTAG"u8.ToArray();

    public static MagicWordCommand FromBytes(byte[] data) {
        return Default;
    }
}
