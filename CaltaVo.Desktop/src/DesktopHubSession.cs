/*
 * Shuts down a remote desktop hub session and streams channel items out through a send delegate.
 * StopSession completes the video frame channel, clears the broadcasts, sends a stop request if a
 * secret key exists, and then stops the hub client. DisposeAsync runs StopSession under a time
 * limit and then disposes the client. Broadcast loops over a channel reader until its writer is
 * completed, so completing a channel ends the loop that reads it.
 */
using Microsoft.Extensions.Logging;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

internal partial class DesktopHubSession : IRemoteSessionHub, IAsyncDisposable
{
    public async Task StopSession(CancellationToken cancellationToken) {
        // Reading the field once means the checks and the calls below all use the same client
        // reference.
        var client = _desktopHubClient;
        // A missing or disconnected client returns here, leaving the frame channel open and the
        // broadcasts untouched.
        if (client == null || client.State == ConnectionState.Disconnected)
            return;
        if (VideoFrameChannel != null)
        {
            // TryComplete does not throw if the channel is already completed, so calling
            // StopSession again is harmless here.
            VideoFrameChannel.Writer.TryComplete();
        }
        _broadcasts.Clear();
        // Without a secret key no stop request is sent, but the connection is still stopped below.
        if (secretKey != null)
        {
            await client.StopSession(new StopSessionRequest
            {
                SecretKey = secretKey,
            }, cancellationToken);
        }
        await client.StopAsync(cancellationToken);
    }

    private async Task<ICollection<string>> GetConnectedClients(CancellationToken cancellationToken)
    {
        // When no connection exists, an empty array is returned instead of calling the hub.
        if (!IsConnected())
            return Array.Empty<string>();

        return await _desktopHubClient.GetConnectedWebClients(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        // StopSession is bounded to 3000 ms so disposal cannot hang; past that the hub client is
        // disposed all the same.
        using var disposeToken = new CancellationTokenSource(3000);
        try
        {
            await StopSession(disposeToken.Token);
        }
        catch (OperationCanceledException) { }

        if (_desktopHubClient != null)
        {

            await _desktopHubClient.DisposeAsync();
        }

    }

    private async Task Broadcast<T>(ChannelReader<T> reader,
        Func<T, Task> broadcast)
    {
        try
        {
            // The read takes no token, so the loop ends only when the writer completes or an
            // exception is thrown.
            await foreach (var item in reader.ReadAllAsync())
            {
                await broadcast(item);
            }

        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            // Any other error ends the loop and is logged only at trace level.
            _logger.LogTrace(e, "Error on Broadcast channel of type: " + typeof(T).ToString());
        }
    }
}
