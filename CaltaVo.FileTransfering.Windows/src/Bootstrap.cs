using Microsoft.Extensions.DependencyInjection;
using CaltaVo.FileTransfering.Windows.Services;

namespace CaltaVo.FileTransfering.Windows;

public static class Bootstrap
{
    public static IServiceCollection AddFileTransfering(this IServiceCollection services)
    {
        // Singletons, so the files being written are tracked in one place for every web client.
        services.AddSingleton<IReadingFilesService, ReadingFilesService>();
        services.AddSingleton<IWritingFilesService, WritingFilesService>();

        return services;
    }
}
