namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Represents a size with width and height dimensions.
/// </summary>
/// <param name="Width">The width in pixels.</param>
/// <param name="Height">The height in pixels.</param>
public readonly record struct Size(int Width, int Height);
