/*
 * Browser-side typed proxy over a SignalR connection, forwarding each call to the IWebHub method
 * whose name nameof supplies. Joining a session returns only a bool, unlike the desktop's typed
 * responses. Streams work both ways as channel readers, while single stream parts, commands and
 * functions go through InvokeAsync, so each waits for the hub to finish and surfaces its errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using CaltaVo.Contracts.SignalR.Interfaces.Web;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Implementations;

public class WebHubClient : BaseHubClient, IWebHubClient
{
    private readonly HubConnection _hubConnection;

    public WebHubClient(HubConnection hubConnection) : base(hubConnection)
    {
        _hubConnection = hubConnection;
    }

    public async Task<bool> ConnectToSession(ConnectToSessionRequest request, CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<bool>(nameof(IWebHub.ConnectToSession), request, cancellationToken);
    }

    public async Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request,
        CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<ReconnectToSessionResponse>(
            nameof(IWebHub.ReconnectToSession), request, cancellationToken);
    }

    public async Task<System.Threading.Channels.ChannelReader<TStreamPart>>
        SubscribeToStream<TStreamPart>(string streamType, StreamOptions streamOptions,
            CancellationToken cancellationToken = default)
    {
        return await _hubConnection.StreamAsChannelAsync<TStreamPart>(nameof(IWebHub.SubscribeToStream),
            streamType, streamOptions, cancellationToken);
    }

    public async Task StartStreaming<TStreamPart>(string streamType,
        System.Threading.Channels.ChannelReader<TStreamPart> stream, CancellationToken cancellationToken = default)
    {
        // The only SendAsync here: it returns once the invocation is sent, while items keep
        // flowing from the reader afterwards.
        await _hubConnection.SendAsync(nameof(IWebHub.StartStreaming), streamType, stream, cancellationToken);
    }

    public async Task WriteStreamPart<TStreamPart>(string streamType, TStreamPart part,
        CancellationToken cancellationToken = default)
    {
        // Sends one part as a whole call and waits for it, in contrast to the channel-based upload
        // above.
        await _hubConnection.InvokeAsync(nameof(IWebHub.WriteStreamPart), streamType, part, cancellationToken);
    }

    public async Task SendCommand<TRequest>(string commandName, TRequest request,
        CancellationToken cancellationToken = default)
    {
        await _hubConnection.InvokeAsync(nameof(IWebHub.SendCommand), commandName, request, cancellationToken);
    }

    public async Task<TResponse> InvokeFunction<TRequest, TResponse>(string functionName, TRequest request,
        CancellationToken cancellationToken = default)
    {
        return await _hubConnection.InvokeAsync<TResponse>(nameof(IWebHub.InvokeFunction), functionName, request,
            cancellationToken);
    }

    /// <summary>
    /// Handler for server pushes with one argument; the returned IDisposable removes just this
    /// handler.
    /// </summary>
    public IDisposable On<TRequest>(string eventName, Func<TRequest, Task> handler)
    {
        return _hubConnection.On(eventName, handler);
    }
}
