/*
 * JSON reply model for connection history: a list of items, each with a SecretId, name, location,
 * last update time and online flag.
 */
using System;
using System.Text.Json.Serialization;

namespace CaltaVo.Contracts.Rest.Models
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Serializable]
    public class HistoryResponse
    {
        /// <summary>
        /// Starts as an empty array rather than null, so an absent key yields no items.
        /// </summary>
        [JsonPropertyName("history_items")]
        public HistoryItem[] HistoryItems { get; init; } = Array.Empty<HistoryItem>();
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    [Serializable]
    public class HistoryItem
    {
        [JsonPropertyName("SecretId")] public string SecretId { get; set; } = string.Empty;

        [JsonPropertyName("Name")] public string Name { get; set; } = string.Empty;

        [JsonPropertyName("Location")] public string Location { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to the local current time when the JSON omits the field.
        /// </summary>
        [JsonPropertyName("LatsDateUpdate")] public DateTime LastDateUpdate { get; set; } = DateTime.Now;

        [JsonPropertyName("isOnline")] public bool isOnline { get; set; }
    }
}
