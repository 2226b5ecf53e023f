/*
 * Marker for one item that travels in a hub stream.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public interface IStreamPart
{
}
