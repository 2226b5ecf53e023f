using System;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Api;
using CaltaVo.Contracts.SignalR.Models;
using Xunit;

namespace CaltaVo.Tests;

[Collection("backend")]
public class HubRelayTests(BackendFixture backend)
{
    private static readonly StreamOptions Options = new(16, StreamFullMode.Wait);

    internal static async Task<T> Within<T>(Task<T> task, int milliseconds = 10000)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(milliseconds)));
        return await task;
    }

    [Fact]
    public async Task DesktopAndWebMeetThroughTheBackend()
    {
        await using var desktop = await backend.Desktop("hash-relay");
        var webConnected = new TaskCompletionSource<string>();
        var command = new TaskCompletionSource<(string, CommandRequest)>();
        desktop.On("WebConnected", id => webConnected.TrySetResult(id));
        desktop.On<CommandRequest>("Ping", (id, request) => command.TrySetResult((id, request)));
        desktop.On<SetDisplayRequest, ScreenSize>("Scale", (id, request) => new ScreenSize(request.DisplayNumber * 2, id.Length));

        var key = (await desktop.StartSession(new StartSessionRequest())).SecretKey;
        Assert.False(string.IsNullOrEmpty(key));

        await using var web = await backend.Web();
        var clipboard = new TaskCompletionSource<ClipboardRequest>();
        var stopped = new TaskCompletionSource<SessionStoppedEvent>();
        web.On<ClipboardRequest>("Clipboard", r => { clipboard.TrySetResult(r); return Task.CompletedTask; });
        web.On<SessionStoppedEvent>("OnSessionWasStopped", e => { stopped.TrySetResult(e); return Task.CompletedTask; });
        Assert.True(await web.ConnectToSession(new ConnectToSessionRequest { SecretKey = key }));
        Assert.Equal(web.ConnectionId, await Within(webConnected.Task));

        var mice = await desktop.SubscribeToStream<MouseEvent>(nameof(MouseEvent), Options);
        var frames = await web.SubscribeToStream<VideoFrame>(nameof(VideoFrame), Options);
        Assert.Equal(new[] { web.ConnectionId }, await desktop.GetConnectedWebClients());

        var webStream = Channel.CreateUnbounded<MouseEvent>();
        await web.StartStreaming(nameof(MouseEvent), webStream.Reader);
        await webStream.Writer.WriteAsync(new MouseEvent("", MouseEventType.ButtonDown, new MousePosition(5, 6), null,
            new ScreenSize(100, 50), 0, MouseButtons.Left));
        var mouse = await Within(mice.ReadAsync().AsTask());
        Assert.Equal((web.ConnectionId, MouseEventType.ButtonDown, 5, 6), (mouse.WebId, mouse.Type, mouse.AbsolutePosition.X, mouse.AbsolutePosition.Y));

        Assert.Equal(new ScreenSize(6, web.ConnectionId!.Length),
            await web.InvokeFunction<SetDisplayRequest, ScreenSize>("Scale", new SetDisplayRequest(3)));

        var desktopStream = Channel.CreateUnbounded<VideoFrame>();
        await desktop.StartStreaming(nameof(VideoFrame), desktopStream.Reader);
        await desktopStream.Writer.WriteAsync(new VideoFrame(new byte[] { 1, 2, 3 }, new FrameInfo(true)));
        var frame = await Within(frames.ReadAsync().AsTask());
        Assert.Equal(new byte[] { 1, 2, 3 }, frame.Data.ToArray());
        Assert.True(frame.Info.IsKeyFrame);

        await web.SendCommand("Ping", new CommandRequest("Ctrl+Alt+Delete"));
        var (commandWebId, request) = await Within(command.Task);
        Assert.Equal((web.ConnectionId, "Ctrl+Alt+Delete"), (commandWebId, request.Command));

        await desktop.RaiseEvent("Clipboard", new ClipboardRequest { Text = "copied" });
        Assert.Equal("copied", (await Within(clipboard.Task)).Text);

        Assert.True((await desktop.StopSession(new StopSessionRequest { SecretKey = key })).SessionWasStopped);
        Assert.Equal(key, (await Within(stopped.Task)).SecretKey);
    }

    [Fact]
    public async Task WrongKeyIsRefusedAndAOneTimeKeyJoinsOnce()
    {
        await using var desktop = await backend.Desktop("hash-otl");
        await desktop.StartSession(new StartSessionRequest { GenerateNewSecretKey = true });
        var otl = await desktop.GetOTL(CancellationToken.None);

        await using var first = await backend.Web();
        await using var second = await backend.Web();
        Assert.False(await first.ConnectToSession(new ConnectToSessionRequest { SecretKey = "wrong" }));
        Assert.True(await first.ConnectToSession(new ConnectToSessionRequest { SecretKey = otl }));
        Assert.False(await second.ConnectToSession(new ConnectToSessionRequest { SecretKey = otl }));
    }

    [Fact]
    public async Task HardwareHashKeepsItsKeyUnlessANewOneIsAsked()
    {
        await using var desktop = await backend.Desktop("hash-keys");
        var first = (await desktop.StartSession(new StartSessionRequest())).SecretKey;
        var again = (await desktop.StartSession(new StartSessionRequest())).SecretKey;
        var renewed = (await desktop.StartSession(new StartSessionRequest { GenerateNewSecretKey = true })).SecretKey;

        Assert.Equal(first, again);
        Assert.NotEqual(first, renewed);
    }

    [Fact]
    public async Task DisconnectedWebClientLeavesTheList()
    {
        await using var desktop = await backend.Desktop("hash-list");
        var key = (await desktop.StartSession(new StartSessionRequest())).SecretKey;
        var web = await backend.Web();
        Assert.True(await web.ConnectToSession(new ConnectToSessionRequest { SecretKey = key }));
        Assert.Equal(new[] { web.ConnectionId }, await desktop.GetConnectedWebClients());

        await web.DisposeAsync();

        for (var i = 0; i < 50 && (await desktop.GetConnectedWebClients()).Any(); i++)
            await Task.Delay(100);
        Assert.Empty(await desktop.GetConnectedWebClients());
    }
}
