/*
 * Positional record holding one time zone string, compared by value.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record ConnectionData(string TimeZone);
