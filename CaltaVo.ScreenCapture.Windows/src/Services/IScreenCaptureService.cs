namespace CaltaVo.ScreenCapture.Windows.Services;

/// <summary>
/// Service for capturing screen content.
/// </summary>
public interface IScreenCaptureService : IDisposable
{
    /// <summary>
    /// Initializes the screen capture service.
    /// </summary>
    /// <param name="fps">Target frames per second for capture.</param>
    /// <param name="encoder">Encoder type to use.</param>
    /// <param name="showCursor">Whether to show the cursor in captured frames.</param>
    /// <param name="frameHandler">Callback to handle captured frames.</param>
    /// <returns>Status code indicating success or failure.</returns>
    int Init(int fps, string encoder, bool showCursor, Func<ScreenFrame, Task>? frameHandler);

    /// <summary>
    /// Asks the capture library to deliver frames to the handler given to Init.
    /// </summary>
    void StartStreaming();

    void StopStreaming();

    void ShowCursor();

    void HideCursor();

    /// <summary>
    /// Sets the active screen to capture.
    /// </summary>
    /// <param name="screenNumber">The screen index.</param>
    /// <returns>True if the screen was successfully set as active.</returns>
    bool SetActiveScreen(int screenNumber);

    /// <summary>
    /// Gets information about all available screens.
    /// </summary>
    /// <returns>An array with the information of each display.</returns>
    DisplayInfo[] GetAllScreens();

    /// <summary>
    /// The output size of the encoded stream. StreamResizer.GetStreamSize gives a value suited to
    /// the connected players.
    /// </summary>
    void SetStreamSize(Size size);

    /// <summary>
    /// Size, DPI and position of the screen as cached by the last SetActiveScreen call.
    /// </summary>
    RCoreSize GetRCoreSize();
}
