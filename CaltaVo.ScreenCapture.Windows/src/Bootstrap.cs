using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using CaltaVo.ScreenCapture.Windows.Services;

namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Bootstrap for configuring Windows screen capture services.
/// </summary>
public static class Bootstrap
{
    /// <summary>
    /// Adds Windows screen capture services to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddScreenCapture([SuppressMessage(
        "Usage",
        "ASP0000:Do not call \'IServiceCollection.BuildServiceProvider\' in \'ConfigureServices\'",
        Justification = "This is a part of the framework")] this IServiceCollection services)
    {
        // Registered as a singleton so one instance keeps the native frame callback and the active
        // screen for the whole container lifetime.
        services.AddSingleton<IScreenCaptureService, ScreenCaptureService>();
        return services;
    }
}
