using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// Style is free-form text; this record defines no set of accepted values.
/// </summary>
public record CursorStyleRequest(string Style) : IHubRequest;
