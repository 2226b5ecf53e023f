/*
 * Server-side web hub contract called by WebHubClient through nameof, with object payloads. It has
 * no session start or stop; a browser only joins or rejoins one.
 */
using System.Threading.Channels;
using System.Threading.Tasks;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Contracts.SignalR.Interfaces.Web;

public interface IWebHub
{
    #region Session Methods

    Task<bool> ConnectToSession(ConnectToSessionRequest request);

    Task<ReconnectToSessionResponse> ReconnectToSession(ReconnectToSessionRequest request);

    #endregion

    #region Stream Methods

    ChannelReader<object> SubscribeToStream(string streamType, StreamOptions streamOptions);

    Task StartStreaming(string streamType, ChannelReader<object> stream);

    /// <summary>
    /// Pushes a single part outside any channel-based stream.
    /// </summary>
    Task WriteStreamPart(string streamType, object part);

    #endregion

    #region Command Methods

    Task SendCommand(string commandName, object args);

    #endregion

    #region Function Methods

    Task<object> InvokeFunction(string functionName, object args);

    #endregion
}
