using System;
using System.Threading.Tasks;
using CaltaVo.Api;

/// <summary>
/// Implements IDisposable, so whoever creates it must dispose it.
/// </summary>
interface IRemoteObserver : IDisposable
{
    DeviceInfoResponse GetDeviceInfo();

    /// <summary>
    /// Each webId argument names the peer that a request belongs to.
    /// </summary>
    void SetClipboard(string webId, ClipboardRequest request);
    
    void SetDisplay(string webId, SetDisplayRequest request);

    void SetScreenSize(string webId, ScreenSize size);

    void SendCommand(string webId, CommandRequest request);

    /// <summary>
    /// Starts uploading files
    /// </summary>
    UploadFilesResponse StartUploadFiles(string webId, UploadFilesRequest request);

    /// <summary>
    /// Uploading a part of a file
    /// </summary>
    Task SendFilePart(UploadFilePart uploadFilePart);

    /// <summary>
    /// End of uploading a number of files
    /// </summary>
    void CompleteUploadFiles(string webId, CompleteUploadFilesRequest request);

    /// <summary>
    /// Canceling uploading a number of files
    /// </summary>
    void CancelUploadFiles(string webId, CancelUploadFilesRequest request);

    /// <summary>
    /// Starts the process of downloading a list of files
    /// </summary>
    void StartDeviceDownloadingFilesPath(string webId, StartDownloadingFilesRequest request);

    /// <summary>
    /// Like SendFilePart, these take no webId and return a Task for callers to await.
    /// </summary>
    Task SendMouseEvent(MouseEvent mouseEvent);

    Task SendKeyboardEvent(KeyboardEvent keyboardEvent);
}
