namespace CaltaVo.Api;

/// <summary>
/// A size in pixels, such as a web player's control size.
/// </summary>
public record ScreenSize(int Width, int Height);
