/*
 * Saves the user's options as indented JSON to Options.json at the app data path from
 * PathsProvider, creating the directory first when it is absolute and missing. Failures are logged
 * instead of thrown, so the caller cannot tell whether the save succeeded.
 */
using System.IO;
using System.Text.Json;
using CaltaVo.DeviceControl.Windows;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using Microsoft.Extensions.Logging;

internal class UserOptionsSaver : IUserOptionsApplier
{
    private readonly ILogger<UserOptionsSaver> logger;

    public UserOptionsSaver(ILogger<UserOptionsSaver> logger)
    {
        this.logger = logger;
    }

    public void ChangeConfiguration(UserOptions options)
    {
        var json = "";
        var filePath = PathsProvider.GetAppDataFilePath("Options.json");

        try
        {
            var directoryName = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directoryName))
            {
                // A relative directory is not created here, so File.WriteAllText resolves it
                // against the current directory.
                if (Path.IsPathRooted(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }

            var serializerOptions = new JsonSerializerOptions {WriteIndented = true};
            json = JsonSerializer.Serialize(options, serializerOptions);

            // Replaces any existing file completely.
            File.WriteAllText(filePath, json);
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "Exception while saving options to file {Path}", filePath);
        }
    }
}
