/*
 * Hub request to start a session; connection time is a nullable TimeSpan here, not integer
 * milliseconds as in the connect request.
 */
using System;

namespace CaltaVo.Contracts.SignalR.Models;

public record StartSessionRequest : IHubRequest
{
    public string? HardwareHash { get; init; }
    public string? ApplicationVersion { get; init; }
    public bool GenerateNewSecretKey { get; init; }
    public string? SecretKey { get; init; }
    public string? TimeZone { get; init; }
    public TimeSpan? ConnectionTime { get; init; }
}
