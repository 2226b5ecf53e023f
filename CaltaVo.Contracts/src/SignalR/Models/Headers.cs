/*
 * Holds a header name as a const, which callers compile in directly.
 */
namespace CaltaVo.Contracts.SignalR.Models;

public class Headers
{
    public const string HardwareHash = "hardware-hash";
}
