using System;
using System.Threading.Tasks;
using CaltaVo.InteractionService.Messages;
using FileInfo = CaltaVo.InteractionService.Messages.FileInfo;

namespace CaltaVo.FileTransfering.Windows.Services;

public interface IWritingFilesService : IDisposable
{
    /// <summary>
    /// Called before the parts of a batch arrive.
    /// </summary>
    void StartWritingFiles(Guid groupId, string clientId, FileInfo[] files);

    Task WriteFilePartAsync(Guid groupId, string clientId, FilePart filePart);
    
    /// <summary>
    /// Called when a batch has been received in full; it opens the download folder.
    /// </summary>
    void CompleteWritingFiles(Guid groupId, string clientId);
    
    /// <summary>
    /// Отменяет загрузки файлов для устройства
    /// </summary>
    void CancelWritingFiles(string clientId);

    /// <summary>
    /// Closes every open file and deletes its partial data, whatever the client.
    /// </summary>
    void CancelAllWritingFiles();
}
