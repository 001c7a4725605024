/*
 * Declares the command errors and the value records used to identify commands and describe their
 * properties. Records compare by value, so two Handle instances wrapping the same pointer are
 * equal.
 */
using System;
using System.Runtime.CompilerServices;

namespace ZenlaLio.Mctrl
{
    [Serializable]
    public class MctrlException : Exception
    {
        public string Command { get; }
        public EmError Detail { get; }
        /// <summary>
        /// The command name is also used as the exception message, and the status code is kept in
        /// Detail.
        /// </summary>
        public MctrlException(string command, EmError error): base(command) 
        {
            Command = command;
            Detail = error;
        }
    }
    [Serializable]
    public class UnsupportedCommandException : Exception
    {
        public CommandUsage Usage { get; }
        public UnsupportedCommandException(CommandUsage usage)
        {
            Usage = usage;
        }
    }

    public record Handle(IntPtr Value);
    public record CommandUsage(ushort Page, ushort ID)
    {
        /// <summary>
        /// Page is padded to four hex digits, but ID is not padded. For example, Page 0x0C with ID
        /// 0xE9 gives "(0x000C, 0xE9)".
        /// </summary>
        public override string ToString()
        {
            return $"(0x{Page:X4}, 0x{ID:X})";
        }
    }
    public record CommandProperty(CommandUsage Usage, byte ReportID, int LogicalMin, int LogicalMax, bool Unsupported, uint Count);
}
