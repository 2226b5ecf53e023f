using System;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Api;
using CaltaVo.Contracts.SignalR.Implementations;
using CaltaVo.Contracts.SignalR.Models;
using Xunit;

namespace CaltaVo.Tests;

[Collection("backend")]
public class SessionObserverTests(BackendFixture backend)
{
    private static readonly StreamOptions Options = new(4, StreamFullMode.DropOldest);

    /// <summary>A viewer that joined the program's session and watches its video stream.</summary>
    private sealed class Viewer : IAsyncDisposable
    {
        public WebHubClient Web = null!;
        public ChannelReader<VideoFrame> Frames = null!;

        /// <summary>Waits for a frame of the given size; the stand-in's header holds it.</summary>
        public async Task FrameOf(int width, int height)
        {
            using var timeout = new CancellationTokenSource(10000);
            while (true)
            {
                var data = (await Frames.ReadAsync(timeout.Token)).Data.ToArray();
                if (BitConverter.ToInt32(data, 4) == width && BitConverter.ToInt32(data, 8) == height)
                    return;
            }
        }

        public ValueTask DisposeAsync() => Web.DisposeAsync();
    }

    private async Task<Viewer> Join(string key)
    {
        var viewer = new Viewer { Web = await backend.Web() };
        Assert.True(await viewer.Web.ConnectToSession(new ConnectToSessionRequest { SecretKey = key }));
        viewer.Frames = await viewer.Web.SubscribeToStream<VideoFrame>(nameof(VideoFrame), Options);
        return viewer;
    }

    private static async Task<MainWindowViewModel> Connected(DesktopHost host)
    {
        var viewModel = host.Get<MainWindowViewModel>();
        await viewModel.ConnectAsync(CancellationToken.None);
        return viewModel;
    }

    private static async Task<string[]> InputAfter(DesktopHost host, int count, int expected)
    {
        for (var i = 0; i < 100 && host.Input().Length < count + expected; i++)
            await Task.Delay(50);
        return host.Input().Skip(count).ToArray();
    }

    [Fact]
    public async Task ViewerWatchesControlsAndSharesTheClipboard()
    {
        using var host = new DesktopHost(backend);
        var viewModel = await Connected(host);
        await using var viewer = await Join(viewModel.Id!);
        var web = viewer.Web;
        await viewer.FrameOf(1280, 1024);

        var info = await web.InvokeFunction<object?, DeviceInfoResponse>(nameof(IRemoteObserver.GetDeviceInfo), null);
        Assert.Equal("6.9.3.0", info.ApplicationInfo.Version);
        Assert.Equal(ControlMode.FullControl, info.ApplicationInfo.ControlMode);
        var screen = Assert.Single(info.Screens);
        Assert.Equal((1280, 1024, true, true), (screen.Size.Width, screen.Size.Height, screen.IsPrimary, screen.IsActive));

        await web.SendCommand(nameof(IRemoteObserver.SetScreenSize), new ScreenSize(640, 480));
        await viewer.FrameOf(600, 480);

        var input = Channel.CreateUnbounded<MouseEvent>();
        await web.StartStreaming(nameof(MouseEvent), input.Reader);
        await input.Writer.WriteAsync(new MouseEvent("", MouseEventType.ButtonDown, new MousePosition(500, 250), null,
            new ScreenSize(1000, 500), 0, MouseButtons.Left));
        Assert.Equal(new[] { "SetCursorPos 640 512", "mouse_event 2 0" }, await InputAfter(host, 0, 2));

        var keys = Channel.CreateUnbounded<KeyboardEvent>();
        await web.StartStreaming(nameof(KeyboardEvent), keys.Reader);
        await keys.Writer.WriteAsync(new KeyboardEvent("", KeyboardEventType.KeyDown, "a", "KeyA", 65, false, 0, SpecialKeys.None));
        Assert.Equal(new[] { "keybd_event 65 0" }, await InputAfter(host, 2, 1));
        await web.SendCommand(nameof(IRemoteObserver.SendCommand), new CommandRequest("Ctrl+Alt+Delete"));
        Assert.Equal(new[] { "keybd_event 17 0", "keybd_event 18 0", "keybd_event 46 0", "keybd_event 46 2", "keybd_event 18 2", "keybd_event 17 2" },
            await InputAfter(host, 3, 6));

        await web.SendCommand(nameof(IRemoteObserver.SetClipboard), new ClipboardRequest { Text = "from the viewer" });
        for (var i = 0; i < 100 && LocalClipboard.Text() != "from the viewer"; i++)
            await Task.Delay(50);
        Assert.Equal("from the viewer", LocalClipboard.Text());

        var clipboard = new TaskCompletionSource<ClipboardRequest>();
        web.On<ClipboardRequest>(nameof(IRemoteSessionHub.SendClipboard), r => { clipboard.TrySetResult(r); return Task.CompletedTask; });
        LocalClipboard.SetText("from the desktop");
        Assert.Equal("from the desktop", (await HubRelayTests.Within(clipboard.Task)).Text);

        var stopped = new TaskCompletionSource<SessionStoppedEvent>();
        web.On<SessionStoppedEvent>("OnSessionWasStopped", e => { stopped.TrySetResult(e); return Task.CompletedTask; });
        await host.Get<IRemoteSessionHub>().StopSession(CancellationToken.None);
        Assert.Equal(viewModel.Id, (await HubRelayTests.Within(stopped.Task)).SecretKey);
    }

    [Fact]
    public async Task NullOrUnknownCommandsInjectNothing()
    {
        using var host = new DesktopHost(backend);
        var viewModel = await Connected(host);
        await using var viewer = await Join(viewModel.Id!);

        await viewer.Web.SendCommand(nameof(IRemoteObserver.SendCommand), new CommandRequest("Ctrl+Bogus"));
        await viewer.Web.SendCommand(nameof(IRemoteObserver.SendCommand), new CommandRequest(null!));
        await viewer.Web.SendCommand(nameof(IRemoteObserver.SendCommand), new CommandRequest("Esc"));

        Assert.Equal(new[] { "keybd_event 27 0", "keybd_event 27 2" }, await InputAfter(host, 0, 2));
    }

    [Fact]
    public async Task LeavingViewerDropsItsPlayerSize()
    {
        using var host = new DesktopHost(backend);
        var viewModel = await Connected(host);
        await using var first = await Join(viewModel.Id!);
        var second = await Join(viewModel.Id!);
        await first.Web.SendCommand(nameof(IRemoteObserver.SetScreenSize), new ScreenSize(640, 480));
        await second.Web.SendCommand(nameof(IRemoteObserver.SetScreenSize), new ScreenSize(320, 240));
        await first.FrameOf(300, 240);

        await second.DisposeAsync();

        await first.FrameOf(600, 480);
    }

    [Fact]
    public async Task DroppedConnectionComesBackUnderTheSameKey()
    {
        using var host = new DesktopHost(backend);
        var viewModel = await Connected(host);
        var key = viewModel.Id!;

        backend.Restart();

        // The backend forgot the session: the key joins again once KeepAlive brought it back.
        var joined = false;
        for (var i = 0; i < 100 && !joined; i++)
        {
            await using var probe = await backend.Web();
            joined = await probe.ConnectToSession(new ConnectToSessionRequest { SecretKey = key });
            if (!joined) await Task.Delay(200);
        }
        Assert.True(joined);
        Assert.Equal(key, viewModel.Id);
        await using var viewer = await Join(key);
        await viewer.FrameOf(1280, 1024);
    }
}
