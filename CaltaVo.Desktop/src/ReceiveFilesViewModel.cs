using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CaltaVo.Api;

internal class ReceiveFilesViewModel : FileTransferViewModelBase
{
    public ReceiveFilesViewModel(IRemoteSessionHub hubClient, string webId, ILogger logger)
        : base(hubClient, webId, logger)
    {
        WindowTitle = CaltaVo.Desktop.Properties.Resources.ReceiveFilesWindow_WindowTitle;
    }

    protected override async Task TransferAsync()
    {
        var request = new CancelUploadFilesRequest();
        // Uses CancellationToken.None so the cancel request still reaches the server after _cts
        // has been cancelled.
        await _hubClient.CancelUploadFilesAsync(WebId, request, CancellationToken.None);
    }
}
