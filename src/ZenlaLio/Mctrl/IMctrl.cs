namespace ZenlaLio.Mctrl;

/// <summary>
/// The count returned by FindEx bounds the index passed to RetrieveEx for the same kinds. ReleaseEx
/// frees what FindEx enumerated.
/// </summary>
public interface IMctrl
{
    // Enumerates devices matching the specified kinds and returns the count.
    int FindEx(DeviceKind kinds);

    // Releases resources associated with the specified device kinds.
    void ReleaseEx(DeviceKind kinds);

    // Retrieves a device handle for the specified kinds and index.
    Handle RetrieveEx(DeviceKind kinds, int index);

    // Retrieves the fixed data for the given handle and usage.
    CommandProperty EmGetFixedData(Handle handle, CommandUsage usage);


    // Retrieves a feature report payload for the specified usage.
    byte[] GetFeatureArray(Handle handle, CommandUsage usage);

    // Sends a feature report payload to the specified usage.
    void SetFeatureArray(Handle handle, CommandUsage usage, byte[] data);
}
