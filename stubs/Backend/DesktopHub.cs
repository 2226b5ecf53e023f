using System.Threading.Channels;
using CaltaVo.Contracts.SignalR.Interfaces.Desktop;
using CaltaVo.Contracts.SignalR.Interfaces.Web;
using CaltaVo.Contracts.SignalR.Models;
using Microsoft.AspNetCore.SignalR;

namespace CaltaVo.StandInBackend;

public class DesktopHub(Sessions sessions, IHubContext<WebHub> web) : Hub, IDesktopHub
{
    private Session Own => sessions.Of(Context.ConnectionId) ?? throw new HubException("No session is started.");

    public async Task<StartSessionResponse> StartSession(StartSessionRequest request)
    {
        var hash = Context.GetHttpContext()?.Request.Headers[Headers.HardwareHash].ToString();
        if (string.IsNullOrEmpty(hash)) hash = request.HardwareHash ?? "";

        var previous = sessions.Of(Context.ConnectionId);
        var session = sessions.Start(Context.ConnectionId, hash, request)
                      ?? throw new HubException("The key is in use.");
        if (previous != null && previous != session)
            await StopAndRemove(previous);
        await web.Clients.Clients(sessions.WebIdsOf(session))
            .SendAsync(nameof(ICallbackWebHub.OnDesktopConnected), new DesktopConnectedEvent());
        return new StartSessionResponse(session.Key);
    }

    public async Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request)
    {
        var session = sessions.Reconnect(Context.ConnectionId, request.PreviousConnectionId, request.SecretKey);
        if (session != null)
            await web.Clients.Clients(sessions.WebIdsOf(session))
                .SendAsync(nameof(ICallbackWebHub.OnDesktopConnected), new DesktopConnectedEvent());
        return new ReconnectToSessionResponse { Reconnected = session != null };
    }

    public async Task<StopSessionResponse> StopSession(StopSessionRequest request)
    {
        var session = sessions.Of(Context.ConnectionId);
        if (session == null || session.Key != request.SecretKey)
            return new StopSessionResponse();
        await StopAndRemove(session);
        return new StopSessionResponse { SessionWasStopped = true };
    }

    private async Task StopAndRemove(Session session)
    {
        var webIds = sessions.WebIdsOf(session);
        sessions.Remove(session);
        await web.Clients.Clients(webIds)
            .SendAsync(nameof(ICallbackWebHub.OnSessionWasStopped), new SessionStoppedEvent { SecretKey = session.Key });
    }

    public Task<string[]> GetConnectedWebClients() => Task.FromResult(sessions.WebIdsOf(Own));

    public Task<string> GetOTL() => Task.FromResult(sessions.CreateOneTimeKey(Own));

    /// <summary>Parts that the session's web clients stream under this type.</summary>
    public ChannelReader<object> SubscribeToStream(string streamType, StreamOptions options) =>
        sessions.Subscribe(Own, Context.ConnectionId, streamType, options);

    /// <summary>Relays the desktop's parts to the web clients subscribed to this type.</summary>
    public async Task StartStreaming(string streamType, ChannelReader<object> stream)
    {
        var session = Own;
        await foreach (var part in stream.ReadAllAsync())
            await sessions.Publish(session, sessions.WebIdsOf(session), streamType, part);
    }

    public async Task RaiseEvent(string eventName, object eventArgs)
    {
        await web.Clients.Clients(sessions.WebIdsOf(Own)).SendAsync(eventName, eventArgs);
    }

    public async Task<object> InvokeFunction(string webId, string functionName, object args)
    {
        if (!sessions.WebIdsOf(Own).Contains(webId))
            throw new HubException("No such web client in this session.");
        return await web.Clients.Client(webId).InvokeAsync<object>(functionName, args, Context.ConnectionAborted);
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        var session = sessions.Of(Context.ConnectionId);
        if (session != null)
        {
            sessions.DesktopLost(session, Context.ConnectionId);
            await web.Clients.Clients(sessions.WebIdsOf(session)).SendAsync(
                nameof(ICallbackWebHub.OnDesktopDisconnected),
                new DesktopDisconnectedEvent { ConnectionId = Context.ConnectionId, SecretKey = session.Key });
        }
        await base.OnDisconnectedAsync(exception);
    }
}
