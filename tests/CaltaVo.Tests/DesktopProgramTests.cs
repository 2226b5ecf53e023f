using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.Clipboard.Windows;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Clipboard.Windows.Services;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Models;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using Microsoft.Extensions.Options;
using Xunit;

namespace CaltaVo.Tests;

[Collection("backend")]
public class DesktopProgramTests(BackendFixture backend)
{
    private async Task<bool> Joins(string? key)
    {
        await using var web = await backend.Web();
        return await web.ConnectToSession(new ConnectToSessionRequest { SecretKey = key });
    }

    [Fact]
    public async Task ConnectGivesTheBackendsKeyAndASetKeyBecomesTheId()
    {
        using var host = new DesktopHost(backend);
        var viewModel = host.Get<MainWindowViewModel>();

        await viewModel.ConnectAsync(CancellationToken.None);

        Assert.Equal(ConnectionState.Connected, viewModel.ConnectionState);
        Assert.True(await Joins(viewModel.Id));
        Assert.Equal("https://viewer.test/chat/main-participant/" + viewModel.Id, viewModel.QRCodeUrl);
        Assert.NotEmpty(viewModel.QrCode.Png);

        Assert.True(await viewModel.TrySetSecretKey("my-own-key"));
        Assert.Equal("my-own-key", viewModel.Id);
        Assert.True(await Joins("my-own-key"));
    }

    [Fact]
    public async Task KeysOfTheWrongLengthAndAnUnchangedIdDoNotReRegister()
    {
        using var host = new DesktopHost(backend);
        var viewModel = host.Get<MainWindowViewModel>();
        await viewModel.ConnectAsync(CancellationToken.None);
        var id = viewModel.Id;
        await using var web = await backend.Web();
        var stopped = new TaskCompletionSource<bool>();
        web.On<SessionStoppedEvent>("OnSessionWasStopped", _ => { stopped.TrySetResult(true); return Task.CompletedTask; });
        Assert.True(await web.ConnectToSession(new ConnectToSessionRequest { SecretKey = id }));

        Assert.False(await viewModel.TrySetSecretKey("short"));
        Assert.False(await viewModel.TrySetSecretKey(new string('k', 33)));
        Assert.True(await viewModel.TrySetSecretKey(id!));

        Assert.Equal(id, viewModel.Id);
        Assert.NotSame(stopped.Task, await Task.WhenAny(stopped.Task, Task.Delay(300)));
    }

    [Fact]
    public async Task ClosingGivesUpOnAStalledBackendAndStillDisconnects()
    {
        var host = new DesktopHost(backend);
        await host.Get<MainWindowViewModel>().ConnectAsync(CancellationToken.None);
        var session = host.Get<IRemoteSessionHub>();

        backend.Pause();
        try
        {
            host.Dispose();
        }
        finally
        {
            backend.Resume();
        }

        Assert.Equal(ConnectionState.Disconnected, session.State);
    }

    [Fact]
    public async Task HealthCheckPicksTheReachableBackend()
    {
        var dead = "http://127.0.0.1:" + BackendFixture.FreePort();
        var resolver = new HealthCheckClient();

        Assert.Equal(backend.Url, await resolver.FindReachableServer(new[] { dead, backend.Url }));
        Assert.Null(await resolver.FindReachableServer(new[] { dead, "http://127.0.0.1:" + BackendFixture.FreePort() }));
    }

    [Fact]
    public void ChangedUserOptionsReadBack()
    {
        using var host = new DesktopHost(backend);
        host.Get<IUserOptionsApplier>().ChangeConfiguration(new UserOptions { ShowCursor = true, FullControl = false });

        using var next = new DesktopHost(backend, System.IO.File.ReadAllText(
            System.IO.Path.Combine(host.Folder, "config", "CaltaVo", "Options.json")));
        var options = next.Get<IOptions<UserOptions>>().Value;

        Assert.True(options.ShowCursor);
        Assert.False(options.FullControl);
    }

    [Fact]
    public async Task ClipboardServiceSetsTextAndReportsALocalChange()
    {
        using var host = new DesktopHost(backend);
        var clipboard = host.Get<IClipboardService>();
        var changed = new TaskCompletionSource<ClipboardModel>();
        clipboard.ClipboardUpdated += (_, e) => changed.TrySetResult(e.Model);

        clipboard.SetClipboard(ClipboardModel.CreateTextClipboard("from the service"));
        Assert.Equal("from the service", LocalClipboard.Text());

        LocalClipboard.SetText("copied locally");
        Assert.Equal(ClipboardModel.CreateTextClipboard("copied locally"), await HubRelayTests.Within(changed.Task));
    }
}

/// <summary>
/// The clipboard as another program on this desktop sees it.
/// </summary>
internal static class LocalClipboard
{
    private static T OnSta<T>(Func<T> read)
    {
        var result = default(T)!;
        var thread = new Thread(() => result = read());
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        return result;
    }

    public static string Text() => OnSta(System.Windows.Forms.Clipboard.GetText);

    public static void SetText(string text) => OnSta(() => { System.Windows.Forms.Clipboard.SetText(text); return true; });
}
