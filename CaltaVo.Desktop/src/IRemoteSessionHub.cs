/*
 * Describes a remote session connection that is disposed asynchronously and reports its connection
 * state and web-client count through events. A session is started against a base URL with a
 * StartSession request and an IRemoteObserver, and ended with StopSession. While it is open, the
 * remaining calls send video frames, cursor, clipboard, control-mode and file-transfer messages,
 * each taking a cancellation token.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.Api;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Contracts.SignalR.Models;

interface IRemoteSessionHub : IAsyncDisposable
{
    ConnectionState State { get; }

    /// <summary>
    /// Raised when the session connects or its connection is lost.
    /// </summary>
    event EventHandler<ConnectionStateEventArgs>? ConnectionStateChanged;

    /// <summary>
    /// Raised with the number of web clients whenever one joins or leaves.
    /// </summary>
    event EventHandler<ClientsCountEventArgs>? ClientsCountChanged;

    /// <summary>
    /// The returned string is nullable, so callers must handle a null result.
    /// </summary>
    Task<string?> StartSession(string baseUrl, StartSessionRequest startSessionRequest,
        IRemoteObserver hubObserver, CancellationToken cancellationToken);

    Task StopSession(CancellationToken cancellationToken);

    Task<ICollection<string>> GetActiveClientsAsync(CancellationToken cancellationToken);

    Task KeepAlive(CancellationToken cancellationToken);

    Task SendVideoFrame(VideoFrame frame, CancellationToken cancellationToken);

    Task SetControlMode(ControlMode controlMode, CancellationToken cancellationToken);

    Task SendClipboard(ClipboardRequest request, CancellationToken cancellationToken);

    Task SetCursorStyle(CursorStyleRequest request, CancellationToken cancellationToken);

    Task SetCursorState(CursorStateRequest request, CancellationToken cancellationToken);

    Task DownloadSelectedFiles(DownloadFilesSelectedRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the broadcast-style calls above, the file-part, download-cancel and upload-cancel
    /// calls take a webId, so each one is addressed to a single client.
    /// </summary>
    Task DownloadFilePart(string webId, DownloadFilePartRequest request,
        CancellationToken cancellationToken);

    Task CancelDownloadFiles(string webId, CancelDownloadFilesRequest request,
        CancellationToken cancellationToken);

    Task CancelUploadFilesAsync(string webId, CancelUploadFilesRequest request,
        CancellationToken cancellationToken);
}
