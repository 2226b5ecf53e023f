using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CaltaVo.Clipboard.Windows.Models;
using Microsoft.Extensions.Logging;
using WinFormsClipboard = System.Windows.Forms.Clipboard;

namespace CaltaVo.Clipboard.Windows.Services;

public interface IClipboardService
{
    /// <summary>
    /// Raised on the service's own thread when the local clipboard changes, not for what
    /// SetClipboard put there.
    /// </summary>
    event EventHandler<UpdateClipboardEventArgs>? ClipboardUpdated;

    void SetClipboard(ClipboardModel model);
}

/// <summary>
/// Works the clipboard through WinForms on one STA thread of its own, which also looks at the
/// clipboard every <see cref="PollInterval"/> to notice local changes.
/// </summary>
internal sealed class ClipboardService : IClipboardService, IDisposable
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

    private readonly ILogger<ClipboardService> _logger;
    private readonly BlockingCollection<Action> _work = new();
    private readonly Thread _thread;
    private ClipboardModel? _current;

    public ClipboardService(ILogger<ClipboardService> logger)
    {
        _logger = logger;
        _thread = new Thread(Run) { IsBackground = true, Name = "Clipboard" };
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    public event EventHandler<UpdateClipboardEventArgs>? ClipboardUpdated;

    public void SetClipboard(ClipboardModel model)
    {
        using var done = new ManualResetEventSlim();
        _work.Add(() =>
        {
            try
            {
                Write(model);
                _current = model;
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
    }

    private void Run()
    {
        _current = Read();
        while (!_work.IsCompleted)
        {
            try
            {
                if (_work.TryTake(out var action, PollInterval))
                {
                    action();
                    continue;
                }

                var model = Read();
                if (model == null || model.Equals(_current))
                    continue;
                _current = model;
                ClipboardUpdated?.Invoke(this, new UpdateClipboardEventArgs(model));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Clipboard access failed");
            }
        }
    }

    private static ClipboardModel? Read()
    {
        if (WinFormsClipboard.ContainsFileDropList())
            return new ClipboardModel(ClipboardMode.Files, Files: WinFormsClipboard.GetFileDropList().Cast<string>().ToArray());

        if (WinFormsClipboard.ContainsImage())
        {
            using var image = WinFormsClipboard.GetImage();
            using var png = new MemoryStream();
            image.Save(png, ImageFormat.Png);
            return new ClipboardModel(ClipboardMode.Image, Image: png.ToArray());
        }

        return WinFormsClipboard.ContainsText() ? ClipboardModel.CreateTextClipboard(WinFormsClipboard.GetText()) : null;
    }

    private static void Write(ClipboardModel model)
    {
        switch (model.Mode)
        {
            case ClipboardMode.Text:
                if (string.IsNullOrEmpty(model.Text))
                    WinFormsClipboard.Clear();
                else
                    WinFormsClipboard.SetText(model.Text);
                break;
            case ClipboardMode.Image when model.Image != null:
                using (var image = Image.FromStream(new MemoryStream(model.Image)))
                    WinFormsClipboard.SetImage(image);
                break;
            case ClipboardMode.Files when model.Files != null:
                var files = new StringCollection();
                files.AddRange(model.Files);
                WinFormsClipboard.SetFileDropList(files);
                break;
        }
    }

    public void Dispose()
    {
        _work.CompleteAdding();
        _thread.Join();
    }
}
