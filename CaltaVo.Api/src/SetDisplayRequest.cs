using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// No range check is applied here; zero or negative numbers pass through unchanged.
/// </summary>
public record SetDisplayRequest(
    int DisplayNumber) : IHubRequest;
