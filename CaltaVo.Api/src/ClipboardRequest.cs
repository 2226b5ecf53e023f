using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// Both members are optional and independent, so text, image, both or neither may arrive.
/// </summary>
public record ClipboardRequest : IHubRequest
{
    public string? Text { get; init; }

    public byte[]? Image { get; init; }
}
