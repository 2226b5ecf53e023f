using System;
using System.IO;
using System.Threading;
using CaltaVo.Desktop;
using Microsoft.Extensions.DependencyInjection;

namespace CaltaVo.Tests;

/// <summary>
/// The program's services as App joins them, with appsettings.json pointing at the test backend,
/// the user's settings and Downloads in a folder of its own, and user32's record in a file.
/// </summary>
public sealed class DesktopHost : IDisposable
{
    public DesktopHost(BackendFixture backend, string? userOptionsJson = null)
    {
        Folder = Path.Combine(Path.GetTempPath(), "caltavo-desktop-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Folder, "config", "CaltaVo"));
        Directory.CreateDirectory(Path.Combine(Folder, "Downloads"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
        Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", Path.Combine(Folder, "Downloads"));
        Environment.SetEnvironmentVariable("USER32_STUB_LOG", InputLog);
        if (userOptionsJson != null)
            File.WriteAllText(Path.Combine(Folder, "config", "CaltaVo", "Options.json"), userOptionsJson);
        File.WriteAllText(Path.Combine(Folder, "appsettings.json"),
            "{ \"RootOptions\": { \"FrontendUrl\": \"https://viewer.test/\", \"BackendServer\": \"" + backend.Url +
            "\", \"Fps\": 30 }, \"LoggingOptions\": { \"Enable\": false } }");
        Services = new ServiceCollection().AddDesktop(Folder).BuildServiceProvider();
    }

    public string Folder { get; }

    public string InputLog => Path.Combine(Folder, "input.log");

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string[] Input() => File.Exists(InputLog) ? File.ReadAllLines(InputLog) : Array.Empty<string>();

    public void Dispose()
    {
        Get<CancellationTokenSource>().Cancel();
        Services.DisposeAsync().AsTask().Wait();
        Environment.SetEnvironmentVariable("USER32_STUB_LOG", null);
        Directory.Delete(Folder, true);
    }
}
