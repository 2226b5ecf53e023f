/*
 * Serializable per-user settings where FullControl starts true and ShowCursor starts false unless
 * assigned.
 */
using System;

namespace CaltaVo.Desktop.ApplicationLayer.Configs;

[Serializable]
public class UserOptions
{
    public bool ShowCursor { get; set; }
    public bool FullControl { get; set; } = true;
}
