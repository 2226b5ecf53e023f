/*
 * Server-to-desktop notifications when a web client joins or leaves.
 */
using System.Threading.Tasks;

namespace CaltaVo.Contracts.SignalR.Interfaces.Desktop;

public interface ICallbackDesktopHub
{
    Task WebConnected(string webId);

    Task WebDisconnected(string webId);
}
