using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CaltaVo.DeviceControl.Windows;

/// <summary>
/// Injects mouse and keyboard input into the desktop through user32.
/// </summary>
public static class InputInjector
{
    private const uint MouseEventLeftDown = 0x0002;
    private const uint MouseEventLeftUp = 0x0004;
    private const uint MouseEventRightDown = 0x0008;
    private const uint MouseEventRightUp = 0x0010;
    private const uint MouseEventMiddleDown = 0x0020;
    private const uint MouseEventMiddleUp = 0x0040;
    private const uint MouseEventWheel = 0x0800;
    private const uint KeyEventKeyUp = 0x0002;

    /// <summary>
    /// Virtual-key codes of the key names a command may combine, such as "Ctrl+Alt+Delete".
    /// </summary>
    private static readonly Dictionary<string, byte> KeyNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Ctrl"] = 0x11, ["Control"] = 0x11, ["Alt"] = 0x12, ["Shift"] = 0x10, ["Win"] = 0x5B,
        ["Delete"] = 0x2E, ["Del"] = 0x2E, ["Esc"] = 0x1B, ["Escape"] = 0x1B, ["Tab"] = 0x09,
        ["Enter"] = 0x0D, ["Space"] = 0x20, ["Backspace"] = 0x08, ["Insert"] = 0x2D, ["Home"] = 0x24,
        ["End"] = 0x23, ["PageUp"] = 0x21, ["PageDown"] = 0x22, ["Left"] = 0x25, ["Up"] = 0x26,
        ["Right"] = 0x27, ["Down"] = 0x28, ["PrintScreen"] = 0x2C,
    };

    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    [DllImport("user32.dll")]
    private static extern void mouse_event(uint flags, int dx, int dy, int data, UIntPtr extraInfo);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);

    public static void MoveMouse(int x, int y)
    {
        SetCursorPos(x, y);
    }

    /// <summary>
    /// Presses or releases a button numbered as a browser numbers them: 0 left, 1 middle, 2 right.
    /// </summary>
    public static void MouseButton(int buttonNumber, bool down)
    {
        var flags = buttonNumber switch
        {
            1 => down ? MouseEventMiddleDown : MouseEventMiddleUp,
            2 => down ? MouseEventRightDown : MouseEventRightUp,
            _ => down ? MouseEventLeftDown : MouseEventLeftUp
        };
        mouse_event(flags, 0, 0, 0, UIntPtr.Zero);
    }

    /// <summary>
    /// Turns the wheel; a positive delta scrolls down, as a browser's deltaY does.
    /// </summary>
    public static void Scroll(double delta)
    {
        mouse_event(MouseEventWheel, 0, 0, -(int)Math.Round(delta), UIntPtr.Zero);
    }

    public static void Key(int virtualKey, bool down)
    {
        keybd_event((byte)virtualKey, 0, down ? 0 : KeyEventKeyUp, UIntPtr.Zero);
    }

    /// <summary>
    /// Presses the keys of a combination such as "Ctrl+Alt+Delete" in order and releases them in
    /// reverse; a combination with a key it does not know is not pressed at all.
    /// </summary>
    public static bool PressCombination(string? combination)
    {
        if (string.IsNullOrWhiteSpace(combination))
            return false;

        var keys = new List<byte>();
        foreach (var name in combination!.Split('+'))
        {
            var key = name.Trim();
            if (KeyNames.TryGetValue(key, out var code))
                keys.Add(code);
            else if (key.Length == 1 && char.IsLetterOrDigit(key[0]))
                keys.Add((byte)char.ToUpperInvariant(key[0]));
            else if (key.Length > 1 && (key[0] == 'F' || key[0] == 'f') && int.TryParse(key.Substring(1), out var number) && number is >= 1 and <= 12)
                keys.Add((byte)(0x6F + number));
            else
                return false;
        }

        foreach (var key in keys)
            Key(key, true);
        for (var i = keys.Count - 1; i >= 0; i--)
            Key(keys[i], false);
        return true;
    }
}
