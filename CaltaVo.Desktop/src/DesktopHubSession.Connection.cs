#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Api;
using CaltaVo.Contracts.SignalR.Implementations;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Interfaces.Desktop;
using CaltaVo.Contracts.SignalR.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

/// <summary>
/// The desktop's side of a session over DesktopHubClient: the observer's handlers, the web's
/// input and file streams handed to the observer, the video stream out, and the events and
/// functions sent to the web side.
/// </summary>
internal partial class DesktopHubSession
{
    private const string DesktopHubPath = "/hubs/desktop";

    /// <summary>
    /// Web parts are not dropped: a lost click or file part would break what it belongs to.
    /// </summary>
    private static readonly StreamOptions WebStreamOptions = new(256, StreamFullMode.Wait);

    /// <summary>
    /// Frames that wait to be sent; when the connection falls behind, the oldest are dropped.
    /// </summary>
    private const int VideoFrameCapacity = 8;

    private readonly ILogger<DesktopHubSession> _logger;
    private readonly List<Task> _broadcasts = new();
    private IDesktopHubClient? _desktopHubClient;
    private Channel<VideoFrame>? VideoFrameChannel;
    private IRemoteObserver? _observer;
    private StartSessionRequest? _startSessionRequest;
    private string? secretKey;
    private string? _connectionId;

    public DesktopHubSession(ILogger<DesktopHubSession> logger)
    {
        _logger = logger;
    }

    public event EventHandler<ConnectionStateEventArgs>? ConnectionStateChanged;

    public event EventHandler<ClientsCountEventArgs>? ClientsCountChanged;

    public ConnectionState State => _desktopHubClient?.State ?? ConnectionState.Disconnected;

    public async Task<string?> StartSession(string baseUrl, StartSessionRequest startSessionRequest,
        IRemoteObserver hubObserver, CancellationToken cancellationToken)
    {
        if (_desktopHubClient != null)
            await _desktopHubClient.DisposeAsync();

        var hubConnection = new HubConnectionBuilder()
            .WithUrl(baseUrl.TrimEnd('/') + DesktopHubPath,
                options => options.Headers[Headers.HardwareHash] = startSessionRequest.HardwareHash ?? string.Empty)
            .Build();
        var client = new DesktopHubClient(hubConnection);
        _desktopHubClient = client;
        _observer = hubObserver;
        RegisterHandlers(client, hubObserver);
        client.Closed += OnClosed;

        await client.StartAsync(cancellationToken);
        var response = await client.StartSession(startSessionRequest, cancellationToken);
        _startSessionRequest = startSessionRequest;
        await OpenStreams(client, response.SecretKey, cancellationToken);
        return secretKey;
    }

    /// <summary>
    /// Brings a dropped connection back into its session: the backend is asked to move the session
    /// to the new connection, and where it no longer knows the session, it is started again under
    /// the same key.
    /// </summary>
    public async Task KeepAlive(CancellationToken cancellationToken)
    {
        var client = _desktopHubClient;
        if (client == null || secretKey == null || _startSessionRequest == null || client.State != ConnectionState.Disconnected)
            return;

        await client.StartAsync(cancellationToken);
        var response = await client.ReconnectToSession(new ReconnectToSessionRequest
        {
            PreviousConnectionId = _connectionId,
            SecretKey = secretKey
        }, cancellationToken);
        var key = response.Reconnected
            ? secretKey
            : (await client.StartSession(_startSessionRequest with { SecretKey = secretKey, GenerateNewSecretKey = false },
                cancellationToken)).SecretKey;
        await OpenStreams(client, key, cancellationToken);
    }

    public Task<ICollection<string>> GetActiveClientsAsync(CancellationToken cancellationToken) =>
        GetConnectedClients(cancellationToken);

    public Task SendVideoFrame(VideoFrame frame, CancellationToken cancellationToken)
    {
        // The capture reuses its buffer for the next frame, so the channel keeps a copy.
        if (IsConnected())
            VideoFrameChannel?.Writer.TryWrite(frame with { Data = frame.Data.ToArray() });
        return Task.CompletedTask;
    }

    public Task SetControlMode(ControlMode controlMode, CancellationToken cancellationToken) =>
        RaiseEvent(nameof(SetControlMode), new ChangeControlModeRequest(controlMode), cancellationToken);

    public Task SendClipboard(ClipboardRequest request, CancellationToken cancellationToken) =>
        RaiseEvent(nameof(SendClipboard), request, cancellationToken);

    public Task SetCursorStyle(CursorStyleRequest request, CancellationToken cancellationToken) =>
        RaiseEvent(nameof(SetCursorStyle), request, cancellationToken);

    public Task SetCursorState(CursorStateRequest request, CancellationToken cancellationToken) =>
        RaiseEvent(nameof(SetCursorState), request, cancellationToken);

    public Task DownloadSelectedFiles(DownloadFilesSelectedRequest request, CancellationToken cancellationToken) =>
        RaiseEvent(nameof(DownloadSelectedFiles), request, cancellationToken);

    public Task DownloadFilePart(string webId, DownloadFilePartRequest request, CancellationToken cancellationToken) =>
        InvokeFunction<DownloadFilePartRequest, DownloadFilePartResponse>(webId, nameof(DownloadFilePart), request,
            cancellationToken);

    public Task CancelDownloadFiles(string webId, CancelDownloadFilesRequest request, CancellationToken cancellationToken) =>
        InvokeFunction<CancelDownloadFilesRequest, CancelDownloadFilesResponse>(webId, nameof(CancelDownloadFiles),
            request, cancellationToken);

    public Task CancelUploadFilesAsync(string webId, CancelUploadFilesRequest request, CancellationToken cancellationToken) =>
        InvokeFunction<CancelUploadFilesRequest, CancelUploadFilesResponse>(webId, nameof(CancelUploadFilesAsync),
            request, cancellationToken);

    private bool IsConnected() => _desktopHubClient?.State == ConnectionState.Connected;

    /// <summary>
    /// Events go to every web client of the session; while disconnected there is no one to tell.
    /// </summary>
    private async Task RaiseEvent<TEvent>(string eventName, TEvent eventArgs, CancellationToken cancellationToken)
    {
        if (IsConnected())
            await _desktopHubClient!.RaiseEvent(eventName, eventArgs, cancellationToken);
    }

    private async Task InvokeFunction<TRequest, TResponse>(string webId, string functionName, TRequest request,
        CancellationToken cancellationToken)
    {
        if (!IsConnected())
            throw new InvalidOperationException("The session is not connected.");
        await _desktopHubClient!.InvokeFunction<TRequest, TResponse>(webId, functionName, request, cancellationToken);
    }

    private void RegisterHandlers(IDesktopHubClient client, IRemoteObserver observer)
    {
        client.On<object, DeviceInfoResponse>(nameof(IRemoteObserver.GetDeviceInfo), (_, _) => observer.GetDeviceInfo());
        client.On<ClipboardRequest>(nameof(IRemoteObserver.SetClipboard), observer.SetClipboard);
        client.On<SetDisplayRequest>(nameof(IRemoteObserver.SetDisplay), observer.SetDisplay);
        client.On<ScreenSize>(nameof(IRemoteObserver.SetScreenSize), observer.SetScreenSize);
        client.On<CommandRequest>(nameof(IRemoteObserver.SendCommand), observer.SendCommand);
        client.On<UploadFilesRequest, UploadFilesResponse>(nameof(IRemoteObserver.StartUploadFiles), observer.StartUploadFiles);
        client.On<CompleteUploadFilesRequest>(nameof(IRemoteObserver.CompleteUploadFiles), observer.CompleteUploadFiles);
        client.On<CancelUploadFilesRequest>(nameof(IRemoteObserver.CancelUploadFiles), observer.CancelUploadFiles);
        client.On<StartDownloadingFilesRequest>(nameof(IRemoteObserver.StartDeviceDownloadingFilesPath),
            observer.StartDeviceDownloadingFilesPath);
        client.On(nameof(ICallbackDesktopHub.WebConnected), webId => { _ = RaiseClientsCount(CancellationToken.None); });
        client.On(nameof(ICallbackDesktopHub.WebDisconnected), webId => { _ = RaiseClientsCount(CancellationToken.None); });
    }

    /// <summary>
    /// Subscribes to the web's streams, which end with each connection, and opens the video stream.
    /// </summary>
    private async Task OpenStreams(IDesktopHubClient client, string key, CancellationToken cancellationToken)
    {
        var observer = _observer!;
        secretKey = key;
        _connectionId = client.ConnectionId;

        _broadcasts.Add(Broadcast(
            await client.SubscribeToStream<MouseEvent>(nameof(MouseEvent), WebStreamOptions, cancellationToken),
            observer.SendMouseEvent));
        _broadcasts.Add(Broadcast(
            await client.SubscribeToStream<KeyboardEvent>(nameof(KeyboardEvent), WebStreamOptions, cancellationToken),
            observer.SendKeyboardEvent));
        _broadcasts.Add(Broadcast(
            await client.SubscribeToStream<UploadFilePart>(nameof(UploadFilePart), WebStreamOptions, cancellationToken),
            observer.SendFilePart));

        VideoFrameChannel = Channel.CreateBounded<VideoFrame>(new BoundedChannelOptions(VideoFrameCapacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });
        await client.StartStreaming(nameof(VideoFrame), VideoFrameChannel.Reader, cancellationToken);

        ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(ConnectionState.Connected, key));
        await RaiseClientsCount(cancellationToken);
    }

    private Task OnClosed(Exception? exception)
    {
        VideoFrameChannel?.Writer.TryComplete();
        _broadcasts.Clear();
        if (exception != null)
            _logger.LogWarning(exception, "The session's connection is lost");
        ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(ConnectionState.Disconnected, secretKey!));
        return Task.CompletedTask;
    }

    private async Task RaiseClientsCount(CancellationToken cancellationToken)
    {
        try
        {
            var clients = await GetConnectedClients(cancellationToken);
            ClientsCountChanged?.Invoke(this, new ClientsCountEventArgs(clients.Count));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to count the web clients");
        }
    }
}
