/*
 * Registers HashCalculator as one shared IHashCalculator, so its cached hash is computed once per
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using CaltaVo.DeviceIdentification.Windows.Services;

namespace CaltaVo.DeviceIdentification.Windows;

public static class Bootstrap
{
    public static IServiceCollection AddDeviceIdentification(this IServiceCollection services)
    {
        services.AddSingleton<IHashCalculator, HashCalculator>();

        return services;
    }
}
