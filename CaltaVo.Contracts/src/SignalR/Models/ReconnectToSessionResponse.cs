/*
 * Hub response with one flag, which is false when left unset.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record ReconnectToSessionResponse : IHubResponse
{
    public bool Reconnected { get; init; }
}
