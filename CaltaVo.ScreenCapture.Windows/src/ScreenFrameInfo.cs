namespace CaltaVo.ScreenCapture.Windows;

/// <summary>
/// Metadata information about a captured screen frame.
/// </summary>
/// <param name="IsKeyFrame">Indicates whether this frame is a key frame (independent decodable frame).</param>
public readonly record struct ScreenFrameInfo(bool IsKeyFrame);
