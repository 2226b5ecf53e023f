/*
 * Exposes a hardware-derived device identifier as a hash string.
 */
namespace CaltaVo.DeviceIdentification.Windows.Services;

public interface IHashCalculator
{
    string GetHardwareHash();
}
