/*
 * Hub event whose only content is a nullable secret key.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record SessionStoppedEvent : IHubEvent
{
    public string? SecretKey { get; init; }
}
