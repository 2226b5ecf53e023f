using System.Threading.Channels;
using CaltaVo.Contracts.SignalR.Interfaces.Desktop;
using CaltaVo.Contracts.SignalR.Interfaces.Web;
using CaltaVo.Contracts.SignalR.Models;
using Microsoft.AspNetCore.SignalR;

namespace CaltaVo.StandInBackend;

public class WebHub(Sessions sessions, IHubContext<DesktopHub> desktop) : Hub, IWebHub
{
    private Session Own => sessions.Of(Context.ConnectionId) ?? throw new HubException("Not connected to a session.");

    private string Desktop(Session session) =>
        session.DesktopConnectionId ?? throw new HubException("The desktop is not connected.");

    public async Task<bool> ConnectToSession(ConnectToSessionRequest request)
    {
        var session = sessions.Join(Context.ConnectionId, request.SecretKey);
        if (session == null) return false;
        await desktop.Clients.Client(Desktop(session)).SendAsync(nameof(ICallbackDesktopHub.WebConnected), Context.ConnectionId);
        return true;
    }

    public async Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request)
    {
        var session = sessions.Join(Context.ConnectionId, request.SecretKey, request.PreviousConnectionId ?? "");
        if (session != null)
        {
            var client = desktop.Clients.Client(Desktop(session));
            await client.SendAsync(nameof(ICallbackDesktopHub.WebDisconnected), request.PreviousConnectionId);
            await client.SendAsync(nameof(ICallbackDesktopHub.WebConnected), Context.ConnectionId);
        }
        return new ReconnectToSessionResponse { Reconnected = session != null };
    }

    /// <summary>Parts that the desktop streams under this type.</summary>
    public ChannelReader<object> SubscribeToStream(string streamType, StreamOptions streamOptions) =>
        sessions.Subscribe(Own, Context.ConnectionId, streamType, streamOptions);

    /// <summary>Relays this web client's parts, stamped with its id, to the desktop.</summary>
    public async Task StartStreaming(string streamType, ChannelReader<object> stream)
    {
        var session = Own;
        await foreach (var part in stream.ReadAllAsync())
            await WriteTo(session, streamType, part);
    }

    public Task WriteStreamPart(string streamType, object part) => WriteTo(Own, streamType, part);

    private Task WriteTo(Session session, string streamType, object part) =>
        sessions.Publish(session, new[] { Desktop(session) }, streamType, Sessions.Stamp(part, Context.ConnectionId));

    public async Task SendCommand(string commandName, object args)
    {
        await desktop.Clients.Client(Desktop(Own)).SendAsync(commandName, Context.ConnectionId, args);
    }

    public async Task<object> InvokeFunction(string functionName, object args)
    {
        return await desktop.Clients.Client(Desktop(Own))
            .InvokeAsync<object>(functionName, Context.ConnectionId, args, Context.ConnectionAborted);
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var session = sessions.Of(Context.ConnectionId);
        sessions.Leave(Context.ConnectionId);
        if (session?.DesktopConnectionId != null)
            await desktop.Clients.Client(session.DesktopConnectionId)
                .SendAsync(nameof(ICallbackDesktopHub.WebDisconnected), Context.ConnectionId);
        await base.OnDisconnectedAsync(exception);
    }
}
