/*
 * Defines log levels, the 32-bit EmError status codes with a sign-based success test, and a
 * logging abstraction. Callers log through IELogger, usually through the per-level extension
 * methods, which pass the format string and argument array unchanged to Log. NullLogger.Instance
 * is one shared logger whose Log does nothing, so code can always hold a non-null logger.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace ZenlaLio
{
    /// <summary>
    /// Values follow declaration order from -2: LOG_LEVEL_NONE is -2, LOG_LEVEL_OFF is -1, Error 0,
    /// Warn 1, Info 2, Debug 3 and LOG_LEVEL_ALL 4.
    /// </summary>
    public enum LogLevel
    {
        [Obsolete("LOG_LEVEL_NONEは使わんで")]
        LOG_LEVEL_NONE = -2,
        [Obsolete("LOG_LEVEL_OFFは使わんで")]
        LOG_LEVEL_OFF,
        /// <summary>
        /// None is an alias with the same value, -1, as LOG_LEVEL_OFF, so the two compare equal.
        /// </summary>
        [Obsolete("Noneは使わんで"), Description("言うてはるや！使わんで")]
        None = LOG_LEVEL_OFF,
        [Description("あかんで")]
        Error,
        [Description("まあ注意して！")]
        Warn,
        [Description("事後報告！")]
        Info,
        [Obsolete, Description("プログラマ向けの超専門用語！")]
        Debug,
        [Obsolete, Description("論外")]
        LOG_LEVEL_ALL,
    }
    public enum EmError : uint
    {
        [Description("正常完了")]
        EM_ERROR_NO_ERROR = 0,

        [Description("マクロが未定義")]
        EM_ERROR_VALUE_UNDEFINED = 0x00000001,

        [Description("フレームワークが未初期化")]
        EM_ERROR_NOT_INITIALIZED = 0x00000002,

        [Description("引数・値が不正")]
        EM_ERROR_INVALID_PARAMETER = 0x00000100,

        [Description("文字列のバイト数不足")]
        EM_ERROR_INSUFFICIENT_SIZE = 0x00000101,

        [Description("NULL ポインタの指定")]
        EM_ERROR_NULL_POINTER = 0x00000102,

        [Description("プロパティ値が不正")]
        EM_ERROR_PROPERTY_VALUE = 0x00000103,

        [Description("ハンドルが不正")]
        EM_ERROR_INVALID_HANDLE = 0x00000104,

        [Description("Usage や Type が異なる")]
        EM_ERROR_TYPE_MISMATCH = 0x00000200,

        [Description("Usage や Page が存在しない")]
        EM_ERROR_NO_ENTRY = 0x00000201,

        [Description("バッファ長が足りない")]
        EM_ERROR_INSUFFICIENT_BUFFER = 0x00000202,

        [Description("ハードエラー")]
        EM_ERROR_SYSTEM_ERROR = 0x80000001,

        [Description("リソース不足")]
        EM_ERROR_OUT_OF_MEMORY = 0x80000002,

        [Description("その上にデバイスがない")]
        EM_ERROR_DEVICE_NOT_EXIST = 0x81000001,

        [Description("他から排他されている")]
        EM_ERROR_DEVICE_BUSY = 0x81000002,

        [Description("その上が HID でない")]
        EM_ERROR_TARGET_NOT_EXIST = 0x82000001,

        [Description("HID 供給タイミングが取れなかったり、Report から HID value が取れなかったり")]
        EM_ERROR_INTERNAL_OPERATION_FAIL = 0x82000002,

        [Description("未知の原因。追加して")]
        EM_ERROR_UNKNOWN_ERROR = 0xF0000000,

        [Description("コマンド未対応")]
        EM_ERROR_COMMAND_NOT_SUPPORTED = 0xFFFFFFFF,
    }
    public static class EmErrorExtentions
    {
        /// <summary>
        /// The cast reinterprets the 32 bits as a signed int, so only codes with the top bit set
        /// count as failures. For example, 0x80000002 becomes -2147483646 and fails, while
        /// 0x00000101 becomes 257 and counts as succeeded.
        /// </summary>
        public static bool IsSucceeded(this EmError value)
        {
            return (int)value >= 0;
        }
        /// <summary>
        /// This is the exact negation of IsSucceeded, so each code passes exactly one of the two
        /// tests.
        /// </summary>
        public static bool IsFailed(this EmError value)
        {
            return (int)value < 0;
        }
    }
    public interface IELogger
    {
        void Log(LogLevel level, string format, params object[] args);
    }
    /// <summary>
    /// Each helper only fixes the level, so any filtering or formatting is left to the logger's
    /// Log.
    /// </summary>
    internal static class IELoggerExtensions 
    { 
        public static void Error(this IELogger logger, string format, params object[] args)
        {
            logger.Log(LogLevel.Error, format, args);
        }
        public static void Warn(this IELogger logger, string format, params object[] args)
        {
            logger.Log(LogLevel.Warn, format, args);
        }
        public static void Info(this IELogger logger, string format, params object[] args)
        {
            logger.Log(LogLevel.Info, format, args);
        }
        public static void Debug(this IELogger logger, string format, params object[] args)
        {
            logger.Log(LogLevel.Debug, format, args);
        }
    }
    internal class NullLogger : IELogger
    {
        /// <summary>
        /// The instance is created once when the type is initialized and then shared by every
        /// caller.
        /// </summary>
        public static IELogger Instance { get; } = new NullLogger();

        public void Log(LogLevel level, string format, params object[] args) { }
    }
}
