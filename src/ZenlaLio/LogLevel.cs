namespace ZenlaLio;

/// <summary>
/// Error is 0 and Debug is 3, so severity falls as the value rises.
/// </summary>
public enum LogLevel
{
    Error,
    Warn,
    Info,
    Debug,
}
