/*
 * JSON reply model carrying a version string and a hash; either stays an empty string when missing
 * from the JSON.
 */
using System;
using System.Text.Json.Serialization;

namespace CaltaVo.Contracts.Rest.Models
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Serializable]
    public class DesktopVersionResponse
    {
        [JsonPropertyName("version")]
        public string Version { get; init; } = string.Empty;

        [JsonPropertyName("hash")]
        public string Hash { get; init; } = string.Empty;
    }
}
