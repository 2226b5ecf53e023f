/*
 * Marker for a message a hub method returns.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public interface IHubResponse
{
}
