/*
 * Typed browser client contract matching IWebHub method for method, with generics in place of
 * object and an optional cancellation token on every call.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Interfaces.Web;

public interface IWebHubClient : IBaseHubClient
{
    Task<bool> ConnectToSession(ConnectToSessionRequest request, CancellationToken cancellationToken = default);
    Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request, CancellationToken cancellationToken = default);
    Task<ChannelReader<TStreamPart>> SubscribeToStream<TStreamPart>(string streamType, StreamOptions streamOptions, CancellationToken cancellationToken = default);
    Task StartStreaming<TStreamPart>(string streamType, ChannelReader<TStreamPart> stream, CancellationToken cancellationToken = default);
    Task WriteStreamPart<TStreamPart>(string streamType, TStreamPart part, CancellationToken cancellationToken = default);
    Task SendCommand<TRequest>(string commandName, TRequest request, CancellationToken cancellationToken = default);
    Task<TResponse> InvokeFunction<TRequest, TResponse>(string functionName, TRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only one On overload here: handlers take one argument and return a task, so they send no
    /// value back to the server.
    /// </summary>
    IDisposable On<TRequest>(string eventName, Func<TRequest, Task> handler);
}
