namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Represents screen size and positioning information including DPI and bounds.
/// </summary>
/// <param name="Width">The width in pixels.</param>
/// <param name="Height">The height in pixels.</param>
/// <param name="DpiX">The horizontal DPI (dots per inch).</param>
/// <param name="DpiY">The vertical DPI (dots per inch).</param>
/// <param name="Left">The left position of the display.</param>
/// <param name="Top">The top position of the display.</param>
public readonly record struct RCoreSize(int Width, int Height, int DpiX, int DpiY, int Left, int Top);
