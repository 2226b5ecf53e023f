using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api
{
    /// <summary>
    /// Size gives the dimensions the screen capture is requested at.
    /// </summary>
    public record ScreenCaptureRequest(ScreenSize Size) : IHubRequest;
}
