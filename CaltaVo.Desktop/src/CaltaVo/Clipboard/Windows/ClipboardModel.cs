using System;
using System.Linq;

namespace CaltaVo.Clipboard.Windows.Models;

public enum ClipboardMode
{
    Text,
    Image,
    Files
}

/// <summary>
/// What the clipboard holds. Equal models hold the same text, the same image bytes and the same
/// file paths.
/// </summary>
public record ClipboardModel(ClipboardMode Mode, string? Text = null, byte[]? Image = null, string[]? Files = null)
{
    public static ClipboardModel CreateTextClipboard(string text) => new(ClipboardMode.Text, Text: text);

    public virtual bool Equals(ClipboardModel? other) =>
        other is not null && Mode == other.Mode && Text == other.Text && Same(Image, other.Image) && Same(Files, other.Files);

    public override int GetHashCode() => (Mode, Text, Image?.Length, Files?.Length).GetHashCode();

    private static bool Same<T>(T[]? first, T[]? second) =>
        first == null ? second == null : second != null && first.SequenceEqual(second);
}
