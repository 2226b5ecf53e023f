/*
 * Server-to-browser notifications about the desktop connecting or disconnecting and the session
 * stopping, each carrying its own event record.
 */
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Interfaces.Web;

public interface ICallbackWebHub
{
    Task OnDesktopConnected(DesktopConnectedEvent @event);

    Task OnDesktopDisconnected(DesktopDisconnectedEvent @event);

    Task OnSessionWasStopped(SessionStoppedEvent @event);
}
