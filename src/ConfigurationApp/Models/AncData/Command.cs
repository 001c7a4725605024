/*
 * Defines the shared wire shape of the configuration commands and dispatches incoming ones to
 * typed records. Each subclass supplies an id byte and a payload. GetBytes frames them, and Parse
 * picks a subclass's FromBytes by id, falling back to UnknownCommand.
 */
using System.Collections.Generic;

namespace ConfigurationApp.Models.AncData;

public abstract record Command {
    public abstract byte Id { get; }
    public abstract IReadOnlyList<byte> Data { get; }

    public int Length => Data.Count;

    /// <summary>
    /// Frames as [id][payload length][payload]; e.g. VersionCommand("0001") gives six bytes: its
    /// id, then 4, then the four ASCII bytes.
    /// </summary>
    public byte[] GetBytes() {
        var id = Id;
        var length = (byte)Length;
        var data = Data;

        var index = 0;
        var bytes = new byte[2 + data.Count];
        bytes[index] = id;
        index++;
        bytes[index] = length;
        index++;
        foreach (var item in data) {
            bytes[index] = item;
            index++;
        }

        return bytes;
    }

    public static Command Parse(byte id, byte[] data) {
        return id switch {
            (byte)CommandId.MagicWord => MagicWordCommand.FromBytes(data),
            (byte)CommandId.Version => VersionCommand.FromBytes(data),
            (byte)CommandId.ProductName => ProductNameCommand.FromBytes(data),
            (byte)CommandId.SerialNumber => SerialNumberCommand.FromBytes(data),
            (byte)CommandId.DeviceId => DeviceIdCommand.FromBytes(data),
            (byte)CommandId.DeviceName => DeviceNameCommand.FromBytes(data),
            _ => new UnknownCommand(id, data)
        };
    }
}
