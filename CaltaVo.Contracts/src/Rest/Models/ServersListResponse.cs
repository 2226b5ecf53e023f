/*
 * JSON reply model listing servers, each with a base URL; the array and the string default to
 * empty when the fields are missing.
 */
using System;
using System.Text.Json.Serialization;

namespace CaltaVo.Contracts.Rest.Models
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Serializable]
    public class ServersListResponse
    {
        [JsonPropertyName("servers")]
        public ServerResponse[] Servers { get; init; } = Array.Empty<ServerResponse>();
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    [Serializable]
    public class ServerResponse
    {
        [JsonPropertyName("baseUrl")]
        public string BaseUrl { get; init; } = string.Empty;
    }
}
