using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// Record equality compares the Screens array by reference, not by its elements.
/// </summary>
public record DeviceInfoResponse(
    ApplicationInfo ApplicationInfo,
    ScreenInfo[] Screens) : IHubResponse;
