using System;
using CaltaVo.Clipboard.Windows.Models;

namespace CaltaVo.Clipboard.Windows;

/// <summary>
/// The local clipboard changed to Model.
/// </summary>
public class UpdateClipboardEventArgs : EventArgs
{
    public UpdateClipboardEventArgs(ClipboardModel model)
    {
        Model = model;
    }

    public ClipboardModel Model { get; }
}
