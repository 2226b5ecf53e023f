using Microsoft.AspNetCore.SignalR.Client;
using Prism.Mvvm;
using CaltaVo.Api;
using CaltaVo.Clipboard.Windows;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Contracts;
using CaltaVo.Events;
using CaltaVo.FileTransfering.Windows;
using CaltaVo.FileTransfering.Windows.EventArgs;
using CaltaVo.FileTransfering.Windows.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CaltaVo;

internal partial class MainViewModel : BindableBase
{
    private async Task SendUrlToServerAsync(CancellationToken cancellationToken = default)
    {
        ResetConnection();
        string id = await SendAsync(false, null, cancellationToken);
        Id = id;
        _qrCode.Update(QRCodeUrl);
    }

    /// <summary>
    /// async void: exceptions here are not observed by a caller. UI work is marshalled to the
    /// dispatcher; with no Application (shutdown), nothing happens.
    /// </summary>
    private async void OnClientsChanged(ClientsInfo info)
    {
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
            return;

        await dispatcher.BeginInvoke(new Action(() => UpdateClients(info)));

        // ClientsCount is compared after UpdateClients ran on the dispatcher, so it may already
        // hold the new count. A notice only shows when the count rose and more than five seconds
        // passed since _lastNotificationTime.
        if (info.ClientsCount > ClientsCount && _lastNotificationTime.Add(TimeSpan.FromSeconds(5)) < DateTime.Now)
            await dispatcher.BeginInvoke(new Action(() => ShowClientConnected(info)));
    }

    private async void SendClipboardTextAsync(UpdateClipboardEventArgs args)
    {
        // A repeated model is skipped unless it carries files, so file lists are resent each time.
        if (args.Model.Equals(_lastClipboardModel) && args.Model.Files == null)
            return;

        _lastClipboardModel = args.Model;
        ClipboardRequest request = new ClipboardRequest();

        switch (_lastClipboardModel.Mode)
        {
            case ClipboardMode.Text:
                request.Text = _lastClipboardModel.Text;
                break;
            case ClipboardMode.Image:
                request.Image = _lastClipboardModel.Image;
                break;
            case ClipboardMode.Files:
                // For files, an empty text is sent after the files themselves.
                request.Text = "";
                if (_lastClipboardModel.Files != null)
                    await SendFilesAsync(_lastClipboardModel.Files);
                break;
        }

        await _signalRService.SetClipboardAsync(request, _cancellationTokenSource.Token);
    }
}
