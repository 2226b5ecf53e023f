/*
 * Server-side desktop hub contract whose method names DesktopHubClient sends through nameof;
 * payloads are object here, while the client side types them through generics.
 */
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Interfaces.Desktop;

public interface IDesktopHub
{
    #region Session Methods

    Task<StartSessionResponse> StartSession(StartSessionRequest request);

    Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request);

    Task<StopSessionResponse> StopSession(StopSessionRequest request);

    Task<string[]> GetConnectedWebClients();

    Task<string> GetOTL();

    #endregion

    #region Stream Methods

    ChannelReader<object> SubscribeToStream(string streamType, StreamOptions options);

    Task StartStreaming(string streamType, ChannelReader<object> stream);

    #endregion

    #region Event Methods

    Task RaiseEvent(string eventName, object eventArgs);

    #endregion

    #region Function Methods

    /// <summary>
    /// Takes a webId before the function name, unlike the web hub's InvokeFunction, which has only
    /// the name and arguments.
    /// </summary>
    Task<object> InvokeFunction(string webId, string functionName, object args);

    #endregion
}
