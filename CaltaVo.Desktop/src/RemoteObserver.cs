#nullable enable
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.Api;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Clipboard.Windows.Services;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using CaltaVo.DeviceControl.Windows;
using CaltaVo.FileTransfering.Windows.Services;
using CaltaVo.InteractionService.Messages;
using CaltaVo.ScreenCapture.Windows.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FileInfo = CaltaVo.InteractionService.Messages.FileInfo;
using Size = CaltaVo.ScreenCapture.Windows.Size;

/// <summary>
/// Acts on what the web clients of the session ask of this device. In full control their input is
/// injected on the active screen; in view-only mode an OverlayWindow per web client shows where it
/// points and clicks. The WPF work stays in methods of its own, so that the rest runs without WPF.
/// </summary>
internal sealed class RemoteObserver : IRemoteObserver
{
    private readonly IRemoteSessionHub _session;
    private readonly IScreenCaptureService _screenCapture;
    private readonly IClipboardService _clipboardService;
    private readonly IWritingFilesService _writingFilesService;
    private readonly IReadingFilesService _readingFilesService;
    private readonly UserOptions _userOptions;
    private readonly ILogger<RemoteObserver> _logger;
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly ConcurrentDictionary<string, ScreenSize> _playerSizes = new();
    private readonly ConcurrentDictionary<string, IDisposable> _overlays = new();
    private readonly ConcurrentDictionary<string, object> _receivers = new();

    public RemoteObserver(IRemoteSessionHub session, IScreenCaptureService screenCapture,
        IClipboardService clipboardService, IWritingFilesService writingFilesService,
        IReadingFilesService readingFilesService, IOptions<UserOptions> userOptions, ILogger<RemoteObserver> logger,
        CancellationTokenSource cancellationTokenSource)
    {
        _session = session;
        _screenCapture = screenCapture;
        _clipboardService = clipboardService;
        _writingFilesService = writingFilesService;
        _readingFilesService = readingFilesService;
        _userOptions = userOptions.Value;
        _logger = logger;
        _cancellationTokenSource = cancellationTokenSource;
        _session.ClientsCountChanged += OnClientsCountChanged;
    }

    private bool FullControl => _userOptions.FullControl;

    public DeviceInfoResponse GetDeviceInfo()
    {
        var screens = _screenCapture.GetAllScreens()
            .Select(s => new ScreenInfo(s.DeviceName, new ScreenSize(s.Size.Width, s.Size.Height), s.BitsPerPixel,
                s.IsPrimary, s.IsActive))
            .ToArray();
        var controlMode = FullControl ? ControlMode.FullControl : ControlMode.ViewOnly;
        return new DeviceInfoResponse(new ApplicationInfo(AppVersions.ProductVersion, controlMode), screens);
    }

    public void SetClipboard(string webId, ClipboardRequest request)
    {
        if (request.Text != null)
            _clipboardService.SetClipboard(ClipboardModel.CreateTextClipboard(request.Text));
        else if (request.Image != null)
            _clipboardService.SetClipboard(new ClipboardModel(ClipboardMode.Image, Image: request.Image));
    }

    public void SetDisplay(string webId, SetDisplayRequest request)
    {
        if (_screenCapture.SetActiveScreen(request.DisplayNumber))
            UpdateStreamSize();
    }

    public void SetScreenSize(string webId, ScreenSize size)
    {
        _playerSizes[webId] = size;
        UpdateStreamSize();
    }

    public void SendCommand(string webId, CommandRequest request)
    {
        if (FullControl)
            InputInjector.PressCombination(request?.Command);
    }

    public UploadFilesResponse StartUploadFiles(string webId, UploadFilesRequest request)
    {
        _writingFilesService.StartWritingFiles(request.GroupId, webId, request.Files.Select(ToFileInfo).ToArray());
        ShowReceiving(webId, request.GroupId);
        return new UploadFilesResponse(request.Files);
    }

    public async Task SendFilePart(UploadFilePart uploadFilePart)
    {
        await _writingFilesService.WriteFilePartAsync(uploadFilePart.GroupId, uploadFilePart.WebId,
            new FilePart(ToFileInfo(uploadFilePart.FileInfo), uploadFilePart.Data, uploadFilePart.Offset));
        if (_receivers.ContainsKey(uploadFilePart.WebId))
            ShowReceived(uploadFilePart);
    }

    public void CompleteUploadFiles(string webId, CompleteUploadFilesRequest request)
    {
        _writingFilesService.CompleteWritingFiles(request.GroupId, webId);
    }

    public void CancelUploadFiles(string webId, CancelUploadFilesRequest request)
    {
        _writingFilesService.CancelWritingFiles(webId);
    }

    public async void StartDeviceDownloadingFilesPath(string webId, StartDownloadingFilesRequest request)
    {
        try
        {
            var files = _readingFilesService.GetDraggedFiles();
            if (files.Length > 0)
                await _session.DownloadSelectedFiles(new DownloadFilesSelectedRequest(request.GroupId, files),
                    _cancellationTokenSource.Token);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to offer the dragged files");
        }
    }

    public Task SendMouseEvent(MouseEvent mouseEvent)
    {
        if (!FullControl)
        {
            ShowPointer(mouseEvent);
            return Task.CompletedTask;
        }

        var (x, y) = ToScreen(mouseEvent);
        InputInjector.MoveMouse(x, y);
        switch (mouseEvent.Type)
        {
            case MouseEventType.ButtonDown:
                InputInjector.MouseButton(mouseEvent.ButtonNumber, true);
                break;
            case MouseEventType.ButtonUp:
                InputInjector.MouseButton(mouseEvent.ButtonNumber, false);
                break;
            case MouseEventType.Scroll when mouseEvent.Scroll is { } delta:
                InputInjector.Scroll(delta);
                break;
        }
        return Task.CompletedTask;
    }

    public Task SendKeyboardEvent(KeyboardEvent keyboardEvent)
    {
        if (FullControl)
            InputInjector.Key(keyboardEvent.KeyCode, keyboardEvent.Type == KeyboardEventType.KeyDown);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A position on the web's player, scaled from its control size to the active screen.
    /// </summary>
    private (int X, int Y) ToScreen(MouseEvent mouseEvent)
    {
        var screen = _screenCapture.GetRCoreSize();
        var control = mouseEvent.ControlSize;
        var x = control is { Width: > 0 }
            ? (int)Math.Round((double)mouseEvent.AbsolutePosition.X * screen.Width / control.Width)
            : mouseEvent.AbsolutePosition.X;
        var y = control is { Height: > 0 }
            ? (int)Math.Round((double)mouseEvent.AbsolutePosition.Y * screen.Height / control.Height)
            : mouseEvent.AbsolutePosition.Y;
        return (screen.Left + x, screen.Top + y);
    }

    private void UpdateStreamSize()
    {
        var screen = _screenCapture.GetRCoreSize();
        _screenCapture.SetStreamSize(StreamResizer.GetStreamSize(new Size(screen.Width, screen.Height),
            _playerSizes.Values.Select(s => new Size(s.Width, s.Height))));
    }

    /// <summary>
    /// Forgets the player sizes and pointers of web clients that left.
    /// </summary>
    private async void OnClientsCountChanged(object? sender, ClientsCountEventArgs e)
    {
        try
        {
            var active = await _session.GetActiveClientsAsync(_cancellationTokenSource.Token);
            var left = _playerSizes.Keys.Union(_overlays.Keys).Except(active).ToArray();
            if (left.Length == 0)
                return;

            foreach (var webId in left)
            {
                _playerSizes.TryRemove(webId, out _);
                if (_overlays.TryRemove(webId, out var overlay))
                    OnWindowThread(overlay.Dispose);
            }
            UpdateStreamSize();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Unable to update the web clients");
        }
    }

    private static FileInfo ToFileInfo(UploadFileInfo file) => new(file.FileId, file.Name, file.Size);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void OnWindowThread(Action action)
    {
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(action);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowPointer(MouseEvent mouseEvent)
    {
        var (x, y) = ToScreen(mouseEvent);
        var screen = _screenCapture.GetRCoreSize();
        // Window positions are in 1/96 inch, the screen's pixels at its DPI.
        var scaleX = screen.DpiX > 0 ? 96.0 / screen.DpiX : 1;
        var scaleY = screen.DpiY > 0 ? 96.0 / screen.DpiY : 1;
        OnWindowThread(() =>
        {
            var overlay = (OverlayWindow)_overlays.GetOrAdd(mouseEvent.WebId, _ => new OverlayWindow(_overlays.Count));
            overlay.Move(x * scaleX, y * scaleY);
            overlay.UpdateFillForEvent(mouseEvent.Type);
            overlay.StartBlinking();
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowReceiving(string webId, Guid groupId)
    {
        OnWindowThread(() =>
        {
            var receiver = (ReceiveFilesViewModel)_receivers.GetOrAdd(webId,
                _ => new ReceiveFilesViewModel(_session, webId, _logger));
            receiver.GroupId = groupId;
            receiver.ProgressValue = 0;
            receiver.ShowWindow();
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowReceived(UploadFilePart part)
    {
        OnWindowThread(() =>
        {
            var receiver = (ReceiveFilesViewModel)_receivers[part.WebId];
            receiver.FileName = part.FileInfo.Name;
            receiver.MaxProgressValue = part.FileInfo.Size;
            receiver.ProgressValue = part.Offset + part.Data.Length;
        });
    }

    public void Dispose()
    {
        _session.ClientsCountChanged -= OnClientsCountChanged;
        foreach (var overlay in _overlays.Values)
            OnWindowThread(overlay.Dispose);
        _overlays.Clear();
        _writingFilesService.CancelAllWritingFiles();
    }
}
