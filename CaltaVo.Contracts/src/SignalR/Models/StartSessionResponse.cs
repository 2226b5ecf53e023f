/*
 * Positional hub response whose secret key, unlike the other records' keys, is non-nullable.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record StartSessionResponse(string SecretKey) : IHubResponse;
