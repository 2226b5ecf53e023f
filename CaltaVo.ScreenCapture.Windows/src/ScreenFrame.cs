namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Represents a captured screen frame with its data and metadata.
/// </summary>
/// <param name="Data">The frame image data.</param>
/// <param name="Info">The frame metadata.</param>
public readonly record struct ScreenFrame(Memory<byte> Data, ScreenFrameInfo Info);
