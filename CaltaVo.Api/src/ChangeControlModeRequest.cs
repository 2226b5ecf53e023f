using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// Uses the same ControlMode type that ApplicationInfo reports back from the device.
/// </summary>
public record ChangeControlModeRequest(
    ControlMode ControlMode) : IHubRequest;
