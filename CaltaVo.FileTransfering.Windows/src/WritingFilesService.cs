using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using CaltaVo.InteractionService.Messages;
using FileInfo = CaltaVo.InteractionService.Messages.FileInfo;

namespace CaltaVo.FileTransfering.Windows.Services;

public class WritingFilesService : IWritingFilesService
{
    private readonly ILogger<WritingFilesService> _logger;
    /// <summary>
    /// Keyed by the file id from each part; one entry per file currently being written, removed on
    /// completion, failure or cancel.
    /// </summary>
    private readonly Dictionary<Guid, UploadingFileContext> _uploadingFiles;

    [DllImport("shell32", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
    [return: MarshalAs(UnmanagedType.LPWStr)]
    private static extern string SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)]Guid rfid, uint dwFlags, nint hToken = 0);

    public WritingFilesService(ILogger<WritingFilesService> logger)
    {
        _logger = logger;
        _uploadingFiles = new Dictionary<Guid, UploadingFileContext>();
    }

    public void StartWritingFiles(Guid groupId, string clientId, FileInfo[] files)
    {
    }

    /// <summary>
    /// The first part for an unseen file id creates the temp file, so parts must arrive in order;
    /// data is appended and the offset is never used to seek.
    /// </summary>
    public async Task WriteFilePartAsync(Guid groupId, string clientId, FilePart filePart)
    {
        var fileInfo = filePart.FileInfo;

        if (!_uploadingFiles.ContainsKey(fileInfo.Id))
        {
            _uploadingFiles[fileInfo.Id] = StartUploadFile(groupId, clientId, fileInfo);
        }

        try
        {
            var uploadingFileContext = _uploadingFiles[fileInfo.Id];
            var fileStream = uploadingFileContext.FileStream;

            await fileStream.WriteAsync(filePart.Data, 0, filePart.Data.Length);

            // The file is finished when offset plus this part's length reaches the declared size;
            // e.g. offset 900 with 100 bytes completes a 1000-byte file.
            if (filePart.Offset + filePart.Data.Length < fileInfo.Size)
            {
                return;
            }

            // The stream must be closed before the move, because an open handle on the temp file
            // makes the rename fail.
            fileStream.Close();
            fileStream.Dispose();
            File.Move(uploadingFileContext.TempFilePath, uploadingFileContext.TargetFilePath);

            _uploadingFiles.Remove(fileInfo.Id);
        }
        catch (Exception ex)
        {
            // On failure the entry is dropped but the stream stays open and the temp file stays on
            // disk.
            _uploadingFiles.Remove(fileInfo.Id);
            _logger.LogError(ex, "Unable to write file part @{fileInfo}", fileInfo);
        }
    }

    public void CompleteWritingFiles(Guid groupId, string clientId)
    {
        Process.Start(GetDownloadFolderPath());
    }

    public void CancelWritingFiles(string clientId)
    {
        // ToArray takes a copy first because entries are removed from the dictionary inside the
        // loop.
        foreach (var uploadingFile in _uploadingFiles.Values.Where(x => x.ClientId == clientId).ToArray())
        {
            try
            {
                uploadingFile.FileStream.Close();
                uploadingFile.FileStream.Dispose();

                if (File.Exists(uploadingFile.TempFilePath))
                    File.Delete(uploadingFile.TempFilePath);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unable to cancel uploading file @{fileInfo}", uploadingFile.FileInfo);
            }

            // Removed even when closing or deleting threw, so a failed cancel does not leave the
            // entry behind.
            _uploadingFiles.Remove(uploadingFile.FileInfo.Id);
        }
    }

    public void CancelAllWritingFiles()
    {
        foreach (var uploadingFile in _uploadingFiles.Values.ToArray())
        {
            try
            {
                uploadingFile.FileStream.Close();
                uploadingFile.FileStream.Dispose();

                if (File.Exists(uploadingFile.TempFilePath))
                    File.Delete(uploadingFile.TempFilePath);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unable to cancel uploading file @{fileInfo}", uploadingFile.FileInfo);
            }
        }

        _uploadingFiles.Clear();
    }

    public void Dispose()
    {
        CancelAllWritingFiles();
    }

    /// <summary>
    /// The name is chosen against existing files only; a temp file in progress with the same name
    /// does not reserve it, so two concurrent files with one name can both get the same target.
    /// </summary>
    private static UploadingFileContext StartUploadFile(Guid groupId, string clientId, FileInfo fileInfo)
    {
        string downloadFolderPath = GetDownloadFolderPath();
        string targetFilePath = GetTargetFilePath(downloadFolderPath, fileInfo.Name); 
        // The temp name adds a suffix to the final name, e.g. "a.txt" is written as
        // "a.txt.rsdownload".
        string tempTargetFilePath = targetFilePath + ".rsdownload";

        var fileStream = File.Create(tempTargetFilePath);
        return new UploadingFileContext(groupId, clientId, fileStream, tempTargetFilePath, targetFilePath, fileInfo);   
    }

    private static string GetTargetFilePath(string parentFolder, string sourceFileName)
    {
        string fileName = sourceFileName;
        // Only characters that occur in the name are replaced, each by an underscore.
        char[] invalidFileNameChars = sourceFileName.Intersect(Path.GetInvalidFileNameChars()).ToArray();
        
        if (invalidFileNameChars.Length != 0)
        {
            // Заменяем недопустимые символы на символы _
            fileName = invalidFileNameChars.Aggregate(fileName, (s, c) => s.Replace(c, '_'));
        }
        
        string shortSourceName = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        string initialTargetFilePath = Path.Combine(parentFolder, shortSourceName + extension);
    
        if (!File.Exists(initialTargetFilePath))
            return initialTargetFilePath;
    
        // если файлы с таким именем уже существуют, добавляем индекс в конец
        for (int i = 1; i < 1000; i++)
        {
            string fileNameWithIndex = Path.Combine(parentFolder, $"{shortSourceName} ({i}){extension}");
    
            if (!File.Exists(fileNameWithIndex))
                return fileNameWithIndex;
        }

        throw new FileLoadException("Could not save file with name " + sourceFileName);
    }
    
    private static string GetDownloadFolderPath()
    {
        // GUID для папки "Загрузки"
        try
        {
            return SHGetKnownFolderPath(new Guid("{374DE290-123F-4565-9164-39C4925E467B}"), 0);
        }
        catch (Exception e)
        {
            try
            {
                // Fallback when the shell call throws; a missing value yields the relative path
                // "\Downloads".
                var userPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\RemoteScreen", "UserPath", null);
                return $"{userPath}\\Downloads";
            }
            catch
            {
                // If the fallback also fails, the original shell error is thrown again.
                throw e;
            }
        }
    }
    
    private record UploadingFileContext(Guid GroupId, string ClientId, FileStream FileStream, string TempFilePath, string TargetFilePath, FileInfo FileInfo);
}
