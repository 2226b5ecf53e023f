using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CaltaVo.FileTransfering.Windows.Services;

public class ReadingFilesService : IReadingFilesService
{
    /// <summary>
    /// Small enough that a part, base64-encoded in a hub message, stays under the hub's 32 KB
    /// default message limit.
    /// </summary>
    private const int PartSize = 16 * 1024;

    /// <summary>
    /// How long a probe window under the cursor waits for a drag to enter it.
    /// </summary>
    private static readonly TimeSpan DragProbeTime = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// A drag delivers its data only to a drop target under the cursor, so a tiny transparent
    /// drop target is put there for a moment and reads the files of a drag that enters it.
    /// </summary>
    public string[] GetDraggedFiles()
    {
        string[] files = Array.Empty<string>();
        var thread = new Thread(() =>
        {
            using var probe = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                AllowDrop = true,
                Opacity = 0.01,
                StartPosition = FormStartPosition.Manual,
                Bounds = new System.Drawing.Rectangle(Cursor.Position.X - 4, Cursor.Position.Y - 4, 8, 8)
            };
            probe.DragEnter += (_, e) =>
            {
                if (e.Data?.GetData(DataFormats.FileDrop) is string[] dragged)
                    files = dragged;
                probe.Close();
            };
            using var timer = new System.Windows.Forms.Timer { Interval = (int)DragProbeTime.TotalMilliseconds };
            timer.Tick += (_, _) => probe.Close();
            timer.Start();
            Application.Run(probe);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        return files;
    }

    /// <summary>
    /// Files go in at the archive's root; a folder goes in under its own name with its whole tree.
    /// </summary>
    public Task<string> ZipFiles(string[] filePaths, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            var zipPath = Path.Combine(Path.GetTempPath(), $"Files-{Guid.NewGuid():N}.zip");
            try
            {
                using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
                foreach (var path in filePaths)
                {
                    var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (Directory.Exists(fullPath))
                        AddFolder(archive, fullPath, Path.GetDirectoryName(fullPath) ?? fullPath, cancellationToken);
                    else
                        archive.CreateEntryFromFile(fullPath, Path.GetFileName(fullPath));
                }
            }
            catch
            {
                File.Delete(zipPath);
                throw;
            }

            return zipPath;
        }, cancellationToken);
    }

    public async IAsyncEnumerable<Memory<byte>> ReadFileByParts(string filePath,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, PartSize, true);
        while (true)
        {
            // A new buffer for each part, as the caller may still hold the previous one.
            var buffer = new byte[PartSize];
            var read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
            if (read == 0)
                yield break;

            yield return new Memory<byte>(buffer, 0, read);
        }
    }

    private static void AddFolder(ZipArchive archive, string folder, string root, CancellationToken cancellationToken)
    {
        var entries = 0;
        foreach (var entry in Directory.EnumerateFileSystemEntries(folder))
        {
            cancellationToken.ThrowIfCancellationRequested();
            entries++;
            if (Directory.Exists(entry))
                AddFolder(archive, entry, root, cancellationToken);
            else
                archive.CreateEntryFromFile(entry, EntryName(entry, root));
        }

        // An empty folder keeps its place in the tree as a directory entry.
        if (entries == 0)
            archive.CreateEntry(EntryName(folder, root) + "/");
    }

    private static string EntryName(string path, string root)
    {
        return path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Replace(Path.DirectorySeparatorChar, '/');
    }
}
