/*
 * Member names match BoundedChannelFullMode in System.Threading.Channels, same order.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public enum StreamFullMode
{
    Wait,
    DropNewest,
    DropOldest,
    DropWrite
}
