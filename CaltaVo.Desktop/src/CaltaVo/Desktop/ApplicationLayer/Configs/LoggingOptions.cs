/*
 * Holds the logging settings: an on/off switch and a minimum level that defaults to Information.
 */
using System;
using Microsoft.Extensions.Logging;

namespace CaltaVo.Desktop.ApplicationLayer.Configs;

[Serializable]
internal class LoggingOptions
{
    public bool Enable { get; set; }
    public LogLevel MinimumLevel { get; set; } = LogLevel.Information;
}
