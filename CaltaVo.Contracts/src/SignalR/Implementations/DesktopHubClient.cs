/*
 * Desktop-side typed proxy over a SignalR connection: each method forwards its arguments to the
 * hub method whose name nameof takes from IDesktopHub, so renaming that interface's methods
 * changes the wire name. Session calls, GetConnectedWebClients, GetOTL and InvokeFunction use
 * InvokeAsync and wait for the server's typed result; StartStreaming and RaiseEvent use SendAsync,
 * which completes once the message is sent rather than when the hub finishes. The On overloads
 * register handlers for calls pushed from the server. The connection must be started through
 * StartAsync first, or the library rejects these calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Interfaces.Desktop;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Implementations;

public class DesktopHubClient : BaseHubClient, IDesktopHubClient
{
    /// <summary>
    /// Same instance as the base class holds, kept here for sending hub calls.
    /// </summary>
    private readonly HubConnection _hubConnection;

    public DesktopHubClient(HubConnection hubConnection) : base(hubConnection)
    {
        _hubConnection = hubConnection;
    }

    public async Task<StartSessionResponse> StartSession(StartSessionRequest request,
        CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<StartSessionResponse>(nameof(IDesktopHub.StartSession), request,
            cancellationToken);
    }

    public async Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request,
        CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<ReconnectToSessionResponse>(
            nameof(IDesktopHub.ReconnectToSession), request, cancellationToken);
    }

    public async Task<StopSessionResponse> StopSession(StopSessionRequest request,
        CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<StopSessionResponse>(nameof(IDesktopHub.StopSession), request,
            cancellationToken);
    }

    public async Task<string[]> GetConnectedWebClients(CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<string[]>(nameof(IDesktopHub.GetConnectedWebClients), cancellationToken);
    }

    /// <summary>
    /// Unlike the other calls, the token has no default and must be passed.
    /// </summary>
    public async Task<string> GetOTL(CancellationToken cancellationToken)
    {
        return await _hubConnection.InvokeAsync<string>(nameof(IDesktopHub.GetOTL), cancellationToken);
    }

    public async Task<System.Threading.Channels.ChannelReader<TStreamPart>>
        SubscribeToStream<TStreamPart>(string streamType, StreamOptions options,
            CancellationToken cancellationToken = default)
    {
        // Server-to-client stream: items the hub produces arrive on the returned reader, which
        // completes when the server ends the stream.
        return await _hubConnection.StreamAsChannelAsync<TStreamPart>(nameof(IDesktopHub.SubscribeToStream),
            streamType, options, cancellationToken);
    }

    public async Task StartStreaming<TStreamPart>(string streamType,
        System.Threading.Channels.ChannelReader<TStreamPart> stream, CancellationToken cancellationToken = default)
    {
        // Client-to-server stream: the library reads items from the given reader and uploads them
        // until the reader completes.
        await _hubConnection.SendAsync(nameof(IDesktopHub.StartStreaming), streamType, stream, cancellationToken);
    }

    public async Task RaiseEvent<TEvent>(string eventName, TEvent eventArgs, CancellationToken cancellationToken = default)
    {
        await _hubConnection.SendAsync(nameof(IDesktopHub.RaiseEvent), eventName, eventArgs, cancellationToken);
    }

    public async Task<TResponse> InvokeFunction<TRequest, TResponse>(string webId, string functionName,
        TRequest request, CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<TResponse>(nameof(IDesktopHub.InvokeFunction), webId, functionName,
            request, cancellationToken);
    }

    public IDisposable On(string eventName, Action<string> handler)
    {
        return _hubConnection.On(eventName, handler);
    }

    public IDisposable On<TRequest>(string eventName, Action<string, TRequest> handler)
    {
        return _hubConnection.On(eventName, handler);
    }

    /// <summary>
    /// The handler's return value is sent back to the server as the result of its call to this
    /// client.
    /// </summary>
    public IDisposable On<TRequest, TResponse>(string eventName, Func<string, TRequest, TResponse> handler)
    {
        return _hubConnection.On(eventName, handler);
    }
}
