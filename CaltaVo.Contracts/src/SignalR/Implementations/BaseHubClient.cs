/*
 * Wraps a SignalR HubConnection supplied by the caller and exposes its lifecycle: start, stop,
 * dispose, handler removal, connection id and state. Closed, Reconnecting and Reconnected
 * subscriptions go straight to that connection, while Connecting is this class's own event, raised
 * only from StartAsync. DisposeAsync disposes the given connection, so the client owns it once
 * constructed, and the derived desktop and web clients send all their hub calls over the same
 * instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using CaltaVo.Contracts.SignalR.Interfaces;

namespace CaltaVo.Contracts.SignalR.Implementations;

public class BaseHubClient : IBaseHubClient
{
    public event Func<string, Task>? Connecting;

    /// <summary>
    /// Add and remove hand the delegate to the connection itself, so nothing is stored here and
    /// unsubscribing needs the same delegate instance.
    /// </summary>
    public event Func<Exception?, Task> Closed
    {
        add => _hubConnection.Closed += value;
        remove => _hubConnection.Closed -= value;
    }

    public event Func<Exception?, Task> Reconnecting
    {
        add => _hubConnection.Reconnecting += value;
        remove => _hubConnection.Reconnecting -= value;
    }

    public event Func<string?, Task> Reconnected
    {
        add => _hubConnection.Reconnected += value;
        remove => _hubConnection.Reconnected -= value;
    }

    private readonly HubConnection _hubConnection;

    public BaseHubClient(HubConnection hubConnection)
    {
        _hubConnection = hubConnection;
    }

    public string? ConnectionId => _hubConnection.ConnectionId;

    public ConnectionState State
    {
        get
        {
            // Maps the library states one to one onto ConnectionState; any value outside the four
            // known ones throws.
            return _hubConnection.State switch
            {
                HubConnectionState.Disconnected => ConnectionState.Disconnected,
                HubConnectionState.Connected => ConnectionState.Connected,
                HubConnectionState.Connecting => ConnectionState.Connecting,
                HubConnectionState.Reconnecting => ConnectionState.Reconnecting,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        var task = _hubConnection.StartAsync(cancellationToken);
        // Raised after the start has begun but before it finishes, with a null argument; the
        // handler's returned task is not awaited.
        Connecting?.Invoke(null);
        await task;
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _hubConnection.StopAsync(cancellationToken);
    }

    public void Remove(string eventName)
    {
        _hubConnection.Remove(eventName);
    }

    public async ValueTask DisposeAsync()
    {
        await _hubConnection.DisposeAsync();
    }

}
