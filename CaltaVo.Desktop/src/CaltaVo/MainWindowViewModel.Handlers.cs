/*
 * Handles server and clipboard events for the main window's view model. Registration resets the
 * connection, stores the new Id and then refreshes the QR code. Client-count changes are
 * marshalled onto the UI dispatcher, and a connection notice appears when the count rises.
 * Clipboard changes become a ClipboardRequest sent over the connection, with any file transfer
 * awaited first.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Prism.Mvvm;
using CaltaVo.Api;
using CaltaVo.Clipboard.Windows;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Contracts;
using CaltaVo.FileTransfering.Windows;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CaltaVo;

internal partial class MainWindowViewModel : BindableBase
{
    private async Task SendUrlToServerAsync(CancellationToken cancellationToken = default)
    {
        ResetConnection();
        Id = await RegisterAsync(false, null, cancellationToken);
        _qrCode.Update(QRCodeUrl);
    }

    private async void OnClientsChanged(ClientsCountEventArgs info)
    {
        // Without a running Application there is no dispatcher, so the event is dropped.
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null)
            return;

        var previousCount = ClientsCount;
        await dispatcher.BeginInvoke(new Action(() => UpdateClients(info)));

        // The count before UpdateClients ran is compared, as UpdateClients sets the new one. A
        // notice only shows when the count rose and more than five seconds passed since
        // _lastNotificationTime.
        if (info.ClientsCount > previousCount && _lastNotificationTime.Add(TimeSpan.FromSeconds(5)) < DateTime.Now)
            await dispatcher.BeginInvoke(new Action(() => ShowClientConnected(info)));
    }

    private async void SendClipboardTextAsync(UpdateClipboardEventArgs args)
    {
        // A repeat of the last model is skipped, except when it carries files, which go on to be
        // sent again.
        if (args.Model.Equals(_lastClipboardModel) && args.Model.Files == null)
            return;

        _lastClipboardModel = args.Model;
        // This empty request is what gets sent if Mode matches none of the cases.
        ClipboardRequest request = new ClipboardRequest();

        switch (_lastClipboardModel.Mode)
        {
            case ClipboardMode.Text:
                request = new ClipboardRequest { Text = _lastClipboardModel.Text };
                break;
            case ClipboardMode.Image:
                request = new ClipboardRequest { Image = _lastClipboardModel.Image };
                break;
            case ClipboardMode.Files:
                // For files only an empty text is sent, after SendFilesAsync finishes.
                request = new ClipboardRequest { Text = "" };
                if (_lastClipboardModel.Files != null)
                    await SendFilesAsync(_lastClipboardModel.Files);
                break;
        }

        await connection.SendClipboard(request, cancellationTokenSource.Token);
    }
}
