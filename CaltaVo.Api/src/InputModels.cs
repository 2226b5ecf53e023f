using System;

namespace CaltaVo.Api;

public enum MouseEventType
{
    Move,
    ButtonDown,
    ButtonUp,
    Scroll
}

/// <summary>
/// Buttons held during a mouse event, as a set.
/// </summary>
[Flags]
public enum MouseButtons
{
    None = 0,
    Left = 1,
    Right = 2,
    Middle = 4
}

/// <summary>
/// Modifier keys held during an input event, as a set.
/// </summary>
[Flags]
public enum SpecialKeys
{
    None = 0,
    Shift = 1,
    Ctrl = 2,
    Alt = 4,
    Meta = 8
}

public enum KeyboardEventType
{
    KeyDown,
    KeyUp
}

/// <summary>
/// ViewOnly shows where viewers point; FullControl lets their input reach the device.
/// </summary>
public enum ControlMode
{
    ViewOnly,
    FullControl
}
