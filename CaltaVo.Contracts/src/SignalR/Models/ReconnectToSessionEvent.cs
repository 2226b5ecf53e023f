/*
 * Hub event pairing the previous and current connection ids with a secret key.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record ReconnectToSessionEvent : IHubEvent
{
    public string? PreviousConnectionId { get; init; }
    public string? CurrentConnectionId { get; init; }
    public string? SecretKey { get; init; }
}
