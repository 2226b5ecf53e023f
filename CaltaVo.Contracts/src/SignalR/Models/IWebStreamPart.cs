/*
 * Stream part that also carries the WebId of a web client.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public interface IWebStreamPart : IStreamPart
{
    string WebId { get; init; }
}
