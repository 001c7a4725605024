/*
 * Only one copy of the program can run at a time. Startup claims a named system mutex; a second
 * launch that finds it already held disposes its handle and shuts down before base startup runs.
 */
using System.Threading;
using System.Windows;

namespace ConfigurationApp;

public partial class App : Application
{
    private static Mutex? _mutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        const string appKey = "CXS-ID-01_SettingTool";

        // The out flag is true only for the process that created the mutex, and initiallyOwned
        // true makes it the owner.
        _mutex = new Mutex(true, appKey, out bool isCreatedNew);
        if (!isCreatedNew)
        {
            _mutex.Dispose();
            _mutex = null;
            Shutdown();
            return;
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();

        base.OnExit(e);
    }
}
