using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// The non-nullable annotation is compile-time only; a deserialized message can still hold null.
/// </summary>
public record CommandRequest(
    string Command) : IHubRequest;
