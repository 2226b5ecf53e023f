/*
 * Hub request giving only the prior connection id and key, no current id.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record ReconnectToSessionRequest : IHubRequest
{
    public string? PreviousConnectionId { get; init; }
    public string? SecretKey { get; init; }
}
