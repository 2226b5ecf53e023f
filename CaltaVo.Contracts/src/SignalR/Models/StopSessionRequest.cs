/*
 * Stop request; SecretKey may be null, as its type allows.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record StopSessionRequest : IHubRequest
{
    public string? SecretKey { get; init; }
}
