/*
 * Wraps the native libmctrl_x64 library: it finds, retrieves and releases devices, and reads and
 * writes per-command feature arrays. ThrowIfError checks each native status, logs the call through
 * a static logger shared by all instances, and throws MctrlException on failure. RetrieveEx turns
 * a native pointer into a Handle, which the command methods take. Both array methods first query
 * fixed data; they refuse unsupported commands and use its Count as the exact byte length.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZenlaLio.Mctrl;

public class Mctrl : IMctrl
{
    /// <summary>
    /// Shared instance, though every instance uses the same static logger.
    /// </summary>
    public static Mctrl Default { get; } = new Mctrl();

    /// <summary>
    /// Replaces the logger for every instance, since logger_ is static.
    /// </summary>
    public static void SetLogger(IELogger logger)
    {
        logger_ = logger;
    }

    /// <summary>
    /// Logs the call name and returns the native result unchanged, with no error check.
    /// </summary>
    public int FindEx(DeviceKind kinds)
    {
        LogFunc();
        return NativeMethods.EmFindEx(kinds);
    }

    public void ReleaseEx(DeviceKind kinds)
    {
        ThrowIfError(NativeMethods.EmReleaseEx(kinds));
    }

    public Handle RetrieveEx(DeviceKind kinds, int index)
    {
        // The out pointer is wrapped only after the status check passes, so a failed call throws
        // instead of returning a Handle.
        ThrowIfError(NativeMethods.EmRetrieveEx(kinds, index, out IntPtr p));
        return new Handle(p);
    }

    public CommandProperty EmGetFixedData(Handle handle, CommandUsage usage)
    {
        // The native call yields report ID, max, min, unsupported flag and count; these are
        // repackaged with the usage into a CommandProperty.
        ThrowIfError(handle, usage, NativeMethods.EmGetFixedData(handle.Value, usage.Page, usage.ID,
            out var id, out var max, out var min, out var unsupported, out var count));
        return new CommandProperty(usage, id, min, max, unsupported, count);
    }

    /// <summary>
    /// Allocates an unmanaged buffer of Count bytes, lets the library fill it, then copies it into
    /// a new array; for example, Count 8 returns an 8-byte array.
    /// </summary>
    public byte[] GetFeatureArray(Handle handle, CommandUsage usage)
    {
        int length = (int)ThrowIfNotSupported(handle, usage, EmGetFixedData(handle, usage)).Count;
        IntPtr buff = IntPtr.Zero;
        try
        {
            buff = Marshal.AllocCoTaskMem(length);
            ThrowIfError(handle, usage, NativeMethods.EmGetFeatureArray(handle.Value,
                usage.Page, usage.ID, buff, (uint)length));
            byte[] data = new byte[length];
            Marshal.Copy(buff, data, 0, length);
            return data;
        }
        finally
        {
            // Runs even when allocation or the native call throws; FreeCoTaskMem ignores
            // IntPtr.Zero, which covers a failed allocation.
            Marshal.FreeCoTaskMem(buff);
        }
    }

    public void SetFeatureArray(Handle handle, CommandUsage usage, byte[] data)
    {
        var p = ThrowIfNotSupported(handle, usage, EmGetFixedData(handle, usage));
        // The array must match Count exactly; for example, Count 4 with a 3-byte array throws
        // before any native call.
        if (p.Count != data.Length)
        {
            throw new ArgumentException($"Data length mismatch. Expected: {p.Count}, Actual: {data.Length}", nameof(data));
        }

        ThrowIfError(handle, usage, NativeMethods.EmSetFeatureArray(handle.Value,
            usage.Page, usage.ID, data, (uint)data.Length));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ThrowIfError(EmError error, [CallerMemberName] string func = "Unknown")
    {
        if (error.IsFailed())
        {
            logger_.Debug("Func: {0}, Error: {1}", func, error);
            throw new MctrlException(func, error);
        }

        logger_.Debug("Func: {0}, OK", func);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ThrowIfError(Handle handle, CommandUsage usage, EmError error, 
        [CallerMemberName] string func = "Unknown")
    {
        if (error.IsFailed())
        {
            logger_.Debug("Func: {0}, Handle: {1}, Command: {2}, Error: {3}", func, handle.Value, usage, error);
            throw new MctrlException(func, error);
        }
        logger_.Debug("Func: {0}, Handle: {1}, Command: {2}, OK", func, handle.Value, usage);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static CommandProperty ThrowIfNotSupported(Handle handle, CommandUsage usage, CommandProperty property)
    {
        if (property.Unsupported)
        {
            logger_.Debug("Command: {0}, Handle: {1}, Error: NotSupported", usage, handle.Value);
            throw new UnsupportedCommandException(usage);
        }
        return property;
    }    

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void LogFunc([CallerMemberName] string func = "Unknown")
    {
        logger_.Debug("Func: {0}", func);
    }

    //--------------------------------------------
    //  NativeMethods
    //--------------------------------------------
    private static IELogger logger_ = NullLogger.Instance;

    /// <summary>
    /// P/Invoke declarations using the cdecl convention; each entry point except EmFindEx returns
    /// an EmError status.
    /// </summary>
    private class NativeMethods
    {
        private const string DLL_NAME = "libmctrl_x64";

        [DllImport(DLL_NAME, EntryPoint = "EmFindEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EmFindEx(DeviceKind kinds);

        [DllImport(DLL_NAME, EntryPoint = "EmReleaseEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EmError EmReleaseEx(DeviceKind kinds);

        [DllImport(DLL_NAME, EntryPoint = "EmRetrieveEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EmError EmRetrieveEx(DeviceKind kinds, int index, out IntPtr h);

        /// <summary>
        /// pbUnSupported is marshalled as a 4-byte Win32 BOOL rather than a 1-byte bool.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "EmGetFixedData", CallingConvention = CallingConvention.Cdecl)]
        public static extern EmError EmGetFixedData(IntPtr h, ushort wUsagePage, ushort wUsageID,
            out byte pbyReportID, out int plMax, out int plMin, [MarshalAs(UnmanagedType.Bool)] out bool pbUnSupported, out uint pdwCount);

        [DllImport(DLL_NAME, EntryPoint = "EmGetFeatureArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern EmError EmGetFeatureArray(IntPtr h, ushort wUsagePage, ushort wUsageID,
            IntPtr pbyData, uint dwSize);

        /// <summary>
        /// SetFeatureArray passes the array's own length as dwSize, after checking it against
        /// Count.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "EmSetFeatureArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern EmError EmSetFeatureArray(IntPtr h, ushort wUsagePage, ushort wUsageID,
            [In] byte[] pbyData, uint dwSize);
    }
}
