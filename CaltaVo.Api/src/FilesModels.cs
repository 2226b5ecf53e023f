using System;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api
{
    public record DownloadFilesSelectedRequest(Guid GroupId, string[] Files);
    
    public record StartDownloadingFilesRequest(Guid GroupId) : IHubRequest;

    /// <summary>
    /// Record equality checks which memory Data points to, not its bytes; identical chunks in
    /// separate buffers compare unequal.
    /// </summary>
    public record DownloadFilePartRequest(Memory<byte> Data, long Offset, DownloadFileInfo FileInfo) : IHubRequest;

    public record DownloadFileInfo(Guid FileId, string Name, long Size, string MimeType);

    public record DownloadFilePartResponse() : IHubResponse;

    public record CancelDownloadFilesRequest() : IHubRequest;

    public record CancelDownloadFilesResponse() : IHubResponse;
}
