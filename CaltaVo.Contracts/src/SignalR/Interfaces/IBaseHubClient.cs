/*
 * Connection lifecycle contract shared by desktop and web clients, plus the four connection states
 * that BaseHubClient maps from the library's own states.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CaltaVo.Contracts.SignalR.Interfaces;

public enum ConnectionState
{
    Disconnected,
    Connected,
    Connecting,
    Reconnecting
}

public interface IBaseHubClient : IAsyncDisposable
{
    event Func<string, Task>? Connecting;
    event Func<Exception?, Task> Closed;
    event Func<Exception?, Task> Reconnecting;
    event Func<string?, Task> Reconnected;
    string? ConnectionId { get; }
    ConnectionState State { get; }
    Task StartAsync(CancellationToken cancellationToken = default);
    Task StopAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Drops every handler registered under the name.
    /// </summary>
    void Remove(string eventName);
}
