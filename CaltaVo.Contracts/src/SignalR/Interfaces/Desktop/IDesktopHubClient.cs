/*
 * Typed desktop client contract: generic stream, event and function methods let callers choose
 * payload types that the hub receives as object. Beyond the base lifecycle it adds session start,
 * rejoin and stop, listing connected web clients, and GetOTL.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Interfaces.Desktop;

public interface IDesktopHubClient : IBaseHubClient
{
    Task<StartSessionResponse> StartSession(StartSessionRequest request, CancellationToken cancellationToken = default);
    Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request, CancellationToken cancellationToken = default);
    Task<StopSessionResponse> StopSession(StopSessionRequest request, CancellationToken cancellationToken = default);
    Task<string[]> GetConnectedWebClients(CancellationToken cancellationToken = default);
    Task<string> GetOTL(CancellationToken cancellationToken);
    Task<ChannelReader<TStreamPart>> SubscribeToStream<TStreamPart>(string streamType, StreamOptions options, CancellationToken cancellationToken = default);
    Task StartStreaming<TStreamPart>(string streamType, ChannelReader<TStreamPart> stream, CancellationToken cancellationToken = default);
    Task<TResponse> InvokeFunction<TRequest, TResponse>(string webId, string functionName, TRequest request, CancellationToken cancellationToken = default);
    Task RaiseEvent<TEvent>(string eventName, TEvent eventArgs, CancellationToken cancellationToken = default);
    /// <summary>
    /// The three On overloads differ in argument count and in whether the handler returns a value
    /// to the server; each returns a disposable that removes that handler.
    /// </summary>
    IDisposable On(string eventName, Action<string> handler);
    IDisposable On<TRequest>(string eventName, Action<string, TRequest> handler);
    IDisposable On<TRequest, TResponse>(string eventName, Func<string, TRequest, TResponse> handler);
}
