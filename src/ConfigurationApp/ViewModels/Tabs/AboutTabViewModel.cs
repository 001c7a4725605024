using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ConfigurationApp.ViewModels.Tabs;

public class AboutTabViewModel : ObservableObject
{
    private readonly Models.Device.DeviceInfo _deviceInfo;

    public Models.Device.DeviceInfo DeviceInfo => _deviceInfo;

    public string ApplicationVersion { get; }
    public string Copyright { get; }


    public AboutTabViewModel(Models.Device.DeviceInfo deviceInfo)
    {
        _deviceInfo = deviceInfo;
        
        var assembly = Assembly.GetExecutingAssembly();
        var product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Unknown Application";
        // If the assembly has no product or version, fixed fallback text is used, so the label is
        // never null.
        var version = assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        ApplicationVersion = $"{product} Ver.{version}";
        
        var copyrightAttr = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
        Copyright = copyrightAttr?.Copyright ?? "© EVSATOR Corporation";
    }
}
