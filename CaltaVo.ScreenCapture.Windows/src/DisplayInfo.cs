namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Represents information about a display/monitor.
/// </summary>
/// <param name="DeviceName">The device name/identifier of the display.</param>
/// <param name="Size">The display size including DPI information.</param>
/// <param name="BitsPerPixel">The color depth in bits per pixel.</param>
/// <param name="IsPrimary">Indicates whether this is the primary display.</param>
/// <param name="IsActive">Indicates whether this display is currently being captured.</param>
public readonly record struct DisplayInfo(string DeviceName, RCoreSize Size, int BitsPerPixel, bool IsPrimary, bool IsActive);
