#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Clipboard.Windows.Services;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Models;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using CaltaVo.Desktop.Properties;
using CaltaVo.DeviceIdentification.Windows.Services;
using CaltaVo.FileTransfering.Windows.Services;
using CaltaVo.ScreenCapture.Windows.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Commands;

namespace CaltaVo;

/// <summary>
/// The main window's state: the session's key (Id), its link and QR code, the connection state,
/// the number of web clients and short notices.
/// </summary>
internal partial class MainWindowViewModel
{
    internal const int MinSecretKeyLength = 6;
    internal const int MaxSecretKeyLength = 32;
    private const string DefaultFrontendUrl = "https://frontend.example/";
    private static readonly TimeSpan KeepAliveRetryDelay = TimeSpan.FromSeconds(5);

    private readonly IRemoteSessionHub connection;
    private readonly CancellationTokenSource cancellationTokenSource;
    private readonly IRemoteObserver _observer;
    private readonly IServerResolver _serverResolver;
    private readonly IScreenCaptureService _screenCapture;
    private readonly IHashCalculator _hashCalculator;
    private readonly IReadingFilesService _readingFilesService;
    private readonly RootOptions _rootOptions;
    private readonly UserOptions _userOptions;
    private readonly ILogger<MainWindowViewModel> _logger;
    private readonly QrCodeImage _qrCode = new();
    private readonly CancellableDelay _noticeDelay = new(3000);

    private string? _id;
    private bool _canEditId;
    private bool isConnecting;
    private int _clientsCount;
    private ConnectionState _connectionState;
    private bool _idIsVisible;
    private string? _notice;
    private DateTime _lastNotificationTime;
    private ClipboardModel? _lastClipboardModel;

    /// <summary>
    /// The key the user gave, which ChangeIdAsync registers under.
    /// </summary>
    private string? _secretKey;

    public MainWindowViewModel(IRemoteSessionHub connection, IRemoteObserver observer, IServerResolver serverResolver,
        IScreenCaptureService screenCapture, IHashCalculator hashCalculator, IReadingFilesService readingFilesService,
        IClipboardService clipboardService, IOptions<RootOptions> rootOptions, IOptions<UserOptions> userOptions,
        ILogger<MainWindowViewModel> logger, CancellationTokenSource cancellationTokenSource)
    {
        this.connection = connection;
        this.cancellationTokenSource = cancellationTokenSource;
        _observer = observer;
        _serverResolver = serverResolver;
        _screenCapture = screenCapture;
        _hashCalculator = hashCalculator;
        _readingFilesService = readingFilesService;
        _rootOptions = rootOptions.Value;
        _userOptions = userOptions.Value;
        _logger = logger;
        UploadFilesCommand = new DelegateCommand(UploadFiles);

        connection.ConnectionStateChanged += (_, e) => OnConnectionStateChanged(e);
        connection.ClientsCountChanged += (_, e) =>
        {
            UpdateStreaming(e.ClientsCount);
            OnClientsChanged(e);
        };
        clipboardService.ClipboardUpdated += (_, e) => SendClipboardTextAsync(e);
    }

    /// <summary>
    /// The session's key. The window's id box binds to it two-way, so that setting the box's text
    /// keeps the binding, but never writes it back (UpdateSourceTrigger Explicit).
    /// </summary>
    public string? Id
    {
        get => _id;
        set
        {
            if (SetProperty(ref _id, value))
                RaisePropertyChanged(nameof(QRCodeUrl));
        }
    }

    public bool CanEditId
    {
        get => _canEditId;
        private set => SetProperty(ref _canEditId, value);
    }

    public int ClientsCount
    {
        get => _clientsCount;
        private set => SetProperty(ref _clientsCount, value);
    }

    public ConnectionState ConnectionState
    {
        get => _connectionState;
        private set => SetProperty(ref _connectionState, value);
    }

    public bool IdIsVisible
    {
        get => _idIsVisible;
        set => SetProperty(ref _idIsVisible, value);
    }

    /// <summary>
    /// A short notice the window shows for a few seconds.
    /// </summary>
    public string? Notice
    {
        get => _notice;
        private set => SetProperty(ref _notice, value);
    }

    /// <summary>
    /// The link a web client opens to join the session.
    /// </summary>
    public string QRCodeUrl =>
        (string.IsNullOrEmpty(_rootOptions.FrontendUrl) ? DefaultFrontendUrl : _rootOptions.FrontendUrl) +
        Resources.Chat_MainParticipant + Id;

    public QrCodeImage QrCode => _qrCode;

    public ICommand UploadFilesCommand { get; }

    /// <summary>
    /// The first connection: registers with the backend, then starts capturing.
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken)
    {
        CanEditId = false;
        isConnecting = true;
        try
        {
            await SendUrlToServerAsync(cancellationToken);
            StartSession();
        }
        finally
        {
            isConnecting = false;
            CanEditId = true;
        }
    }

    /// <summary>
    /// Registers under the key the user gave: empty for a new key, else 6 to 32 characters. A key
    /// of another length is refused.
    /// </summary>
    public async Task<bool> TrySetSecretKey(string secretKey)
    {
        var length = secretKey.Length;
        if (length is > 0 and < MinSecretKeyLength or > MaxSecretKeyLength)
            return false;

        _secretKey = secretKey;
        await ChangeIdAsync(cancellationTokenSource.Token);
        return true;
    }

    /// <summary>
    /// Registers again under the key the user gave, if it differs from Id.
    /// </summary>
    public async Task ChangeIdAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var id = _secretKey ?? Id ?? string.Empty;
        _secretKey = null;
        try
        {
            await ConnectAsync(id);
            _qrCode.Update(QRCodeUrl);
        }
        finally
        {
            isConnecting = false;
            CanEditId = true;
        }
    }

    public void NotifyLinkCopied()
    {
        ShowNotice(Resources.Notice_LinkCopied);
    }

    /// <summary>
    /// Sends the files to every connected web client, each with its own progress window.
    /// </summary>
    public async Task SendFilesAsync(string[] filePaths)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            await dispatcher.InvokeAsync(() => SendFilesAsync(filePaths)).Task.Unwrap();
            return;
        }

        var clients = await connection.GetActiveClientsAsync(cancellationTokenSource.Token);
        await Task.WhenAll(clients.Select(webId =>
        {
            var sendFiles = new SendFilesViewModel(connection, webId, _logger);
            sendFiles.ShowWindow();
            return sendFiles.SendFilesAsync(webId, filePaths, _readingFilesService);
        }));
    }

    /// <summary>
    /// Starts the session with the backend that answers: with the given key, else the key this
    /// device had, or a new one when asked; returns the key.
    /// </summary>
    private async Task<string> RegisterAsync(bool generateNewSecretKey, string? secretKey,
        CancellationToken cancellationToken)
    {
        var servers = string.IsNullOrEmpty(_rootOptions.BackendServer)
            ? _rootOptions.RootBackendServers ?? Array.Empty<string>()
            : new[] { _rootOptions.BackendServer! };
        var baseUrl = await _serverResolver.FindReachableServer(servers)
                      ?? throw new InvalidOperationException("No backend server answers.");

        var request = new StartSessionRequest
        {
            HardwareHash = _hashCalculator.GetHardwareHash(),
            ApplicationVersion = AppVersions.ProductVersion,
            GenerateNewSecretKey = generateNewSecretKey,
            SecretKey = string.IsNullOrEmpty(secretKey) ? null : secretKey,
            TimeZone = TimeZoneInfo.Local.Id
        };
        return await connection.StartSession(baseUrl, request, _observer, cancellationToken)
               ?? throw new InvalidOperationException("The backend gave no key.");
    }

    /// <summary>
    /// Capture starts on the first screen that initialises; frames flow while web clients are
    /// connected.
    /// </summary>
    private void StartSession()
    {
        if (_screenCapture.Init(_rootOptions.Fps, _rootOptions.Encoder, _userOptions.ShowCursor, SendFrameAsync) < 0)
            _logger.LogWarning("No screen can be captured");
        UpdateStreaming(ClientsCount);
    }

    private void ResetConnection()
    {
        UpdateStreaming(0);
        ClientsCount = 0;
        _lastClipboardModel = null;
    }

    private async Task DisconnectAsync(CancellationToken cancellationToken)
    {
        UpdateStreaming(0);
        await connection.StopSession(cancellationToken);
    }

    private void UpdateStreaming(int clientsCount)
    {
        if (clientsCount > 0)
            _screenCapture.StartStreaming();
        else
            _screenCapture.StopStreaming();
    }

    private void UpdateClients(ClientsCountEventArgs info)
    {
        ClientsCount = info.ClientsCount;
    }

    private void ShowClientConnected(ClientsCountEventArgs info)
    {
        _lastNotificationTime = DateTime.Now;
        ShowNotice(Resources.Notice_ClientConnected);
    }

    private void ShowNotice(string notice)
    {
        Notice = notice;
        _ = _noticeDelay.RunAfterDelayAsync(() => Notice = null);
    }

    /// <summary>
    /// A connection lost while no (re)connection is under way is brought back into its session,
    /// retried until it is back, a new connection begins or the program ends.
    /// </summary>
    private async void OnConnectionStateChanged(ConnectionStateEventArgs e)
    {
        ConnectionState = e.State;
        if (e.State != ConnectionState.Disconnected || isConnecting || Id == null)
            return;

        var token = cancellationTokenSource.Token;
        while (!token.IsCancellationRequested && !isConnecting && connection.State == ConnectionState.Disconnected)
        {
            try
            {
                await connection.KeepAlive(token);
                return;
            }
            catch (Exception exception)
            {
                _logger.LogWarning(exception, "The session can't be brought back yet");
            }

            try
            {
                await Task.Delay(KeepAliveRetryDelay, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }
}
