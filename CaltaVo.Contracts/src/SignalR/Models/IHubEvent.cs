/*
 * Marker for a message raised as an event to the other side.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public interface IHubEvent
{
}
