/*
 * Capacity and full-buffer behaviour passed with each stream subscription.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record StreamOptions(int Capacity, StreamFullMode FullMode);
