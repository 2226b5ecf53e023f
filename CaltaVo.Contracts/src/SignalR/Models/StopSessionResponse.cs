/*
 * Stop result; SessionWasStopped stays false unless the server sets it.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record StopSessionResponse : IHubResponse
{
    public bool SessionWasStopped { get; init; }
}
