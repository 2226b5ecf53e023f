namespace CaltaVo.ScreenCapture.Windows.Services;

/// <summary>
/// Utility class for calculating optimal stream dimensions based on screen and player constraints.
/// </summary>
public static class StreamResizer
{
    /// <summary>
    /// Calculates the optimal stream size based on screen size and required player sizes.
    /// </summary>
    /// <param name="screenSize">The screen size.</param>
    /// <param name="playerSizes">Sizes required by players.</param>
    /// <returns>The calculated size to use for streaming.</returns>
    public static Size GetStreamSize(Size screenSize, IEnumerable<Size> playerSizes)
    {
        // Picks the player size with the smallest pixel area. On equal areas the first one is
        // kept.
        Size? validSize = null;
        foreach (var playerSize in playerSizes)
        {
            validSize ??= playerSize;
            if (validSize.Value.Width * validSize.Value.Height > playerSize.Width * playerSize.Height)
                validSize = playerSize;
        }

        // With no players the stream stays at screen size.
        if (validSize is null) return screenSize;
        // The stream is never scaled up past the screen.
        if (validSize.Value.Width >= screenSize.Width && validSize.Value.Height >= screenSize.Height) return screenSize;

        var screenAspectRatio = (double)screenSize.Width / screenSize.Height;
        var sizeAspectRatio = (double)validSize.Value.Width / validSize.Value.Height;

        // The result keeps the screen's aspect ratio within the player box. For a 1920x1080 screen
        // and a 1280x1024 player, width stays 1280 and height becomes 1280/1920*1080 = 720.
        if (screenAspectRatio > sizeAspectRatio)
        {
            validSize = validSize.Value with { Height = Convert.ToInt32((double)validSize.Value.Width / screenSize.Width * screenSize.Height) };
            return validSize.Value;
        }

        validSize = validSize.Value with { Width = Convert.ToInt32((double)validSize.Value.Height / screenSize.Height * screenSize.Width) };
        return validSize.Value;
    }
}
