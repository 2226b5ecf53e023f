/*
 * Hub event with no fields, so its type alone is the whole message.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public record DesktopConnectedEvent : IHubEvent;
