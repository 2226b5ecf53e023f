using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// Visibility travels as a bare bool; the record itself names neither value's meaning.
/// </summary>
public record CursorStateRequest(bool State) : IHubRequest;
