namespace ZenlaLio;

public interface IELogger
{
     /// <summary>
     /// Messages are given as a format string plus arguments, not as prebuilt text.
     /// </summary>
     void Log(LogLevel level, string format, params object[] args);
}
