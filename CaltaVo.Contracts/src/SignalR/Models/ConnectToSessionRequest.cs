/*
 * Hub request with optional key and time zone; connection time is plain integer milliseconds.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record ConnectToSessionRequest : IHubRequest
{
    public string? SecretKey { get; init; }
    public string? TimeZone { get; init; }
    public int ConnectionTimeInMilliseconds { get; init; }
}
