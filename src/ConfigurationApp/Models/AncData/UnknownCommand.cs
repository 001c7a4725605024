/*
 * Keeps any command whose id Parse does not recognise, so GetBytes can still frame it back with
 * its original id and payload.
 */
using System;
using System.Collections.Generic;

namespace ConfigurationApp.Models.AncData;

public record UnknownCommand : Command {
    private readonly byte _id;
    private readonly IReadOnlyList<byte> _data;
    
    public override byte Id => _id;
    public override IReadOnlyList<byte> Data => _data;

    public UnknownCommand(byte id, IReadOnlyList<byte> data) {
        if (data.Count > 128)
            throw new ArgumentException("Data length exceeds 128 bytes.", nameof(data));
        
        _id = id;
        // Stored as passed, not copied.
        _data = data;
    }
}
