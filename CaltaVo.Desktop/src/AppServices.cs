using System.IO;
using System.Threading;
using CaltaVo.Clipboard.Windows.Services;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using CaltaVo.DeviceControl.Windows;
using CaltaVo.DeviceIdentification.Windows;
using CaltaVo.FileTransfering.Windows;
using CaltaVo.ScreenCapture.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CaltaVo.Desktop;

/// <summary>
/// The program's services, as App joins them; the window itself is added by App. Kept apart from
/// App so that no WPF type is needed to build them.
/// </summary>
internal static class AppServices
{
    public static IServiceCollection AddDesktop(this IServiceCollection services, string programFolder)
    {
        var settings = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(programFolder, "appsettings.json"), optional: false)
            .Build();
        var userSettings = new ConfigurationBuilder()
            .AddJsonFile(PathsProvider.GetAppDataFilePath("Options.json"), optional: true)
            .Build();
        var loggingOptions = settings.GetSection(nameof(LoggingOptions)).Get<LoggingOptions>() ?? new LoggingOptions();

        services.AddSingleton(loggingOptions);
        services.AddLogging(logging =>
        {
            logging.SetMinimumLevel(loggingOptions.MinimumLevel);
            if (loggingOptions.Enable)
                logging.AddDebug();
        });
        services.Configure<RootOptions>(settings.GetSection(nameof(RootOptions)));
        services.Configure<UserOptions>(userSettings);
        services.AddSingleton(new CancellationTokenSource());

        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<IMessageDialog, InteractiveControls>();
        services.AddSingleton<IServerResolver, HealthCheckClient>();
        services.AddSingleton<IUserOptionsApplier, UserOptionsSaver>();
        services.AddSingleton<IRemoteSessionHub, DesktopHubSession>();
        services.AddSingleton<IClipboardService, ClipboardService>();
        services.AddSingleton<IRemoteObserver, RemoteObserver>();
        services.AddScreenCapture();
        services.AddDeviceIdentification();
        services.AddFileTransfering();

        return services;
    }
}
