/*
 * Marker for a message a hub method takes as its request.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public interface IHubRequest
{
}
