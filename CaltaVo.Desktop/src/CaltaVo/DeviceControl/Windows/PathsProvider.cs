using System;
using System.IO;

namespace CaltaVo.DeviceControl.Windows;

public static class PathsProvider
{
    private const string ProgramFolder = "CaltaVo";

    /// <summary>
    /// A file of this program under the user's application-data folder; the folder is not created
    /// here.
    /// </summary>
    public static string GetAppDataFilePath(string fileName)
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(appData, ProgramFolder, fileName);
    }
}
