using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CaltaVo.FileTransfering.Windows.Services;

public interface IReadingFilesService
{
    /// <summary>
    /// Paths of the files currently being dragged.
    /// </summary>
    string[] GetDraggedFiles();
    
    Task<string> ZipFiles(string[] filePaths, CancellationToken cancellationToken);

    IAsyncEnumerable<Memory<byte>> ReadFileByParts(string filePath, CancellationToken cancellationToken);
}
