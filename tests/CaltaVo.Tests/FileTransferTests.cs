using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CaltaVo.FileTransfering.Windows;
using CaltaVo.FileTransfering.Windows.Services;
using CaltaVo.InteractionService.Messages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using FileInfo = CaltaVo.InteractionService.Messages.FileInfo;

namespace CaltaVo.Tests;

public class FileTransferTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "caltavo-files-" + Guid.NewGuid().ToString("N"));
    private readonly string _downloads;
    private readonly ServiceProvider _provider;

    public FileTransferTests()
    {
        _downloads = Path.Combine(_folder, "Downloads");
        Directory.CreateDirectory(_downloads);
        // The shell32 stand-in answers this folder for Downloads.
        Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", _downloads);
        _provider = new ServiceCollection().AddLogging().AddFileTransfering().BuildServiceProvider();
    }

    private IWritingFilesService Writing => _provider.GetRequiredService<IWritingFilesService>();
    private IReadingFilesService Reading => _provider.GetRequiredService<IReadingFilesService>();

    private static byte[] Bytes(int length, int seed) => Enumerable.Range(seed, length).Select(i => (byte)i).ToArray();

    private Task Write(string clientId, FileInfo file, byte[] data, long offset) =>
        Writing.WriteFilePartAsync(Guid.Empty, clientId, new FilePart(file, data, offset));

    [Fact]
    public async Task ReceivedFilesLandInDownloads()
    {
        var group = Guid.NewGuid();
        var first = new FileInfo(Guid.NewGuid(), "first.bin", 7);
        var second = new FileInfo(Guid.NewGuid(), "second.txt", 3);
        Writing.StartWritingFiles(group, "web1", new[] { first, second });

        await Writing.WriteFilePartAsync(group, "web1", new FilePart(first, Bytes(4, 0), 0));
        await Writing.WriteFilePartAsync(group, "web1", new FilePart(first, Bytes(3, 4), 4));
        await Writing.WriteFilePartAsync(group, "web1", new FilePart(second, Bytes(3, 9), 0));
        // Mono's shell-execute on Linux can't open a folder (it never reaches its xdg-open
        // fallback), so opening Downloads fails here; the files are complete before that.
        var opening = Record.Exception(() => Writing.CompleteWritingFiles(group, "web1"));
        Assert.True(opening is null or Win32Exception);

        Assert.Equal(Bytes(7, 0), File.ReadAllBytes(Path.Combine(_downloads, "first.bin")));
        Assert.Equal(Bytes(3, 9), File.ReadAllBytes(Path.Combine(_downloads, "second.txt")));
        Assert.Empty(Directory.GetFiles(_downloads, "*.rsdownload"));
    }

    [Fact]
    public async Task InvalidCharactersBecomeUnderscoresAndTakenNamesGetAnIndex()
    {
        await Write("web1", new FileInfo(Guid.NewGuid(), "a/b.txt", 1), Bytes(1, 0), 0);
        await Write("web1", new FileInfo(Guid.NewGuid(), "a/b.txt", 1), Bytes(1, 5), 0);

        Assert.Equal(Bytes(1, 0), File.ReadAllBytes(Path.Combine(_downloads, "a_b.txt")));
        Assert.Equal(Bytes(1, 5), File.ReadAllBytes(Path.Combine(_downloads, "a_b (1).txt")));
    }

    [Fact]
    public async Task CancellingOneClientKeepsTheOtherGoingAndCancellingAllDeletesEveryPart()
    {
        var mine = new FileInfo(Guid.NewGuid(), "mine.bin", 4);
        var theirs = new FileInfo(Guid.NewGuid(), "theirs.bin", 4);
        await Write("web1", mine, Bytes(2, 0), 0);
        await Write("web2", theirs, Bytes(2, 0), 0);

        Writing.CancelWritingFiles("web1");

        Assert.Equal(new[] { "theirs.bin.rsdownload" }, Directory.GetFiles(_downloads).Select(Path.GetFileName));
        await Write("web2", theirs, Bytes(2, 2), 2);
        Assert.Equal(Bytes(4, 0), File.ReadAllBytes(Path.Combine(_downloads, "theirs.bin")));

        await Write("web1", new FileInfo(Guid.NewGuid(), "x.bin", 9), Bytes(2, 0), 0);
        await Write("web2", new FileInfo(Guid.NewGuid(), "y.bin", 9), Bytes(2, 0), 0);
        Writing.CancelAllWritingFiles();
        Assert.Equal(new[] { "theirs.bin" }, Directory.GetFiles(_downloads).Select(Path.GetFileName));
    }

    [Fact]
    public async Task SentFileAndZipComeBackWhole()
    {
        var source = Path.Combine(_folder, "source");
        Directory.CreateDirectory(Path.Combine(source, "tree", "inner"));
        var big = Path.Combine(source, "big.bin");
        File.WriteAllBytes(big, Bytes(40000, 1));
        File.WriteAllText(Path.Combine(source, "note.txt"), "note");
        File.WriteAllText(Path.Combine(source, "tree", "inner", "deep.txt"), "deep");

        var joined = new MemoryStream();
        await foreach (var part in Reading.ReadFileByParts(big, CancellationToken.None))
            joined.Write(part.ToArray(), 0, part.Length);
        Assert.Equal(File.ReadAllBytes(big), joined.ToArray());

        var zip = await Reading.ZipFiles(new[] { big, Path.Combine(source, "note.txt"), Path.Combine(source, "tree") },
            CancellationToken.None);
        using (var archive = ZipFile.OpenRead(zip))
        {
            Assert.Equal(new[] { "big.bin", "note.txt", "tree/inner/deep.txt" },
                archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            using var reader = new StreamReader(archive.GetEntry("tree/inner/deep.txt")!.Open());
            Assert.Equal("deep", reader.ReadToEnd());
        }
        File.Delete(zip);
    }

    [Fact]
    public void NoDragGivesNoFiles()
    {
        Assert.Empty(Reading.GetDraggedFiles());
    }

    public void Dispose()
    {
        _provider.Dispose();
        Environment.SetEnvironmentVariable("XDG_DOWNLOAD_DIR", null);
        Directory.Delete(_folder, true);
    }
}
