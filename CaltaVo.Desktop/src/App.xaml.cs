using System;
using System.Threading;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace CaltaVo.Desktop;

/// <summary>
/// The program's start: builds the container and shows the main window. Closing the window stops
/// the session, as disposing the container disposes DesktopHubSession, then ends the program.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var services = new ServiceCollection()
            .AddDesktop(AppDomain.CurrentDomain.BaseDirectory)
            .AddSingleton<LoginWindow>()
            .BuildServiceProvider();

        var window = services.GetRequiredService<LoginWindow>();
        window.Closed += async (_, _) =>
        {
            try
            {
                services.GetRequiredService<CancellationTokenSource>().Cancel();
                await services.DisposeAsync();
            }
            finally
            {
                Shutdown();
            }
        };
        MainWindow = window;
        window.Show();
    }
}
