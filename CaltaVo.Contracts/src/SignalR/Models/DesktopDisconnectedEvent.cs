/*
 * Hub event naming a connection id and a secret key, both nullable.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record DesktopDisconnectedEvent : IHubEvent
{
    public string? ConnectionId { get; init; }
    public string? SecretKey { get; init; }
}
