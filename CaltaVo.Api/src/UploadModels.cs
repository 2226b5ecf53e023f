using System;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api
{
    /// <summary>
    /// Record equality compares the Files array by reference, not by its elements.
    /// </summary>
    public record CompleteUploadFilesRequest(Guid GroupId, UploadFileInfo[] Files)
        : IHubRequest;

    public record CancelUploadFilesRequest()
        : IHubRequest;

    public record UploadFileInfo(Guid FileId, string Name, long Size, string MimeType);

    public record CancelUploadFilesResponse() : IHubResponse;
}
