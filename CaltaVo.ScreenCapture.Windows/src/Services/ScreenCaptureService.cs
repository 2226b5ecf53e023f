/*
 * Drives a native screen-capture library through P/Invoke and turns its callbacks into managed
 * frames and log entries. The constructor registers the frame and log callbacks; Init sets the
 * encoder and cursor properties, stores the frame handler and picks the first screen that
 * initializes. SetActiveScreen starts the native display, waits on its status and caches the size
 * it reports. Frames arrive on FrameReadyHandler, which copies them into pooled buffers and passes
 * them to the stored handler. StartStreaming and StopStreaming only toggle whether the native side
 * should deliver frames.
 */
using System.Buffers;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Size = CaltaVo.ScreenCapture.Windows.Size;

namespace CaltaVo.ScreenCapture.Windows.Services;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Interoperability", "CA1401:P/Invokes should not be visible", Justification = "Need to be visible, is use internal only")]
internal class ScreenCaptureService
    : IScreenCaptureService
{
    // ---- Native imports

    private const string DllName = "RCore.dll";

    [DllImport(DllName, EntryPoint = "RCore_Init", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool InitDisplay(int displayNumber);

    [DllImport(DllName, EntryPoint = "RCore_Close", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CloseInternal();

    [DllImport(DllName, EntryPoint = "RCore_PropsSet", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool SetConfigProperty(string name, string value);

    /// <summary>
    /// SetActiveScreen reads a negative value as failure and zero as still initializing.
    /// </summary>
    [DllImport(DllName, EntryPoint = "RCore_StateGet", CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetInitStatus();

    /// <summary>
    /// Fills the six values through the refs; GetRCoreScreenSize ignores the int result.
    /// </summary>
    [DllImport(DllName, EntryPoint = "RCore_GetScreenSize", CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetScreenSizeInternal(
        ref int _nWidth, ref int _nHeight,
        ref int nDPI_X, ref int nDPI_Y,
        ref int nLeft, ref int nTop);

    [DllImport(DllName, EntryPoint = "RCore_GetScreenName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
    private static extern void GetScreenName([MarshalAs(UnmanagedType.BStr)] ref string name);

    [DllImport(DllName, EntryPoint = "RCore_GetScreenCount", CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetScreenCountInternal(bool _bForceCheck);

    [DllImport(DllName, EntryPoint = "RCore_NeedFrames", CallingConvention = CallingConvention.Cdecl)]
    private static extern void NeedFrames(bool isNeeded);

    [DllImport(DllName, EntryPoint = "RCore_WebPageSize", CallingConvention = CallingConvention.Cdecl)]
    private static extern void SetStreamSizeInternal(int width, int height);

    [DllImport(DllName, EntryPoint = "RCore_OnFrameready")]
    private static extern void OnFrameReady(
        [MarshalAs(UnmanagedType.FunctionPtr)] FrameReadyCallback cb);

    [DllImport(DllName, EntryPoint = "RCore_OnLog")]
    private static extern void OnLog(
        [MarshalAs(UnmanagedType.FunctionPtr)] LogCallback cb);

    private readonly ILogger<ScreenCaptureService> _logger;

    // delegates must stay referenced for the lifetime of the callbacks!
    private readonly FrameReadyCallback _frameReadyCallback;
    private readonly LogCallback _logCallback;

    /// <summary>
    /// Stays -1 until a screen initializes successfully, so GetAllScreens marks no display active
    /// before that.
    /// </summary>
    private int _activeScreen = -1;
    /// <summary>
    /// Cached copy of the native size, refreshed by each SetActiveScreen call that gets past the
    /// status check, even when that init reported failure.
    /// </summary>
    private RCoreSize _rCoreSize;

    // --- interop types -------------------------------------------------------
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void FrameReadyCallback(nint frameDataPtr, int length, bool isKeyFrame);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void LogCallback(string message, int logLevel);

    public ScreenCaptureService(ILogger<ScreenCaptureService> logger)
    {
        _logger = logger;
        _frameReadyCallback = FrameReadyHandler;
        _logCallback = LogHandler;
        // The frame and log callbacks are registered once, before any Init, so they stay in place
        // whichever screen is chosen later.
        OnFrameReady(_frameReadyCallback);
        OnLog(_logCallback);
    }

    /// <summary>
    /// Initializes the screen capture service with the specified settings.
    /// </summary>
    /// <param name="fps">Target frames per second.</param>
    /// <param name="encoder">Encoder type to use.</param>
    /// <param name="showCursor">Whether to show the cursor in the capture.</param>
    /// <param name="frameHandler">Callback to handle captured frames.</param>
    /// <returns>The index of the captured screen.</returns>
    public int Init(int fps, string encoder, bool showCursor, Func<ScreenFrame, Task>? frameHandler)
    {
        // The properties are set before any display is initialized, so the first InitDisplay
        // already uses them.
        SetConfigProperty("encoder", encoder);
        SetConfigProperty("cursor", showCursor ? "1" : "0");

        _frameHandler = frameHandler;

        // Screen 0 is tried first; if it fails, the loop tries each index from 0 up to a freshly
        // forced count and returns the first success. For example, with three screens where 0
        // fails and 1 succeeds, the result is 1; if none succeed, the result is -1.
        if (SetActiveScreen(0)) return 0;

        var count = GetScreenCount(true);
        for (var i = 0; i < count; i++) if (SetActiveScreen(i)) return i;

        return -1;
    }

    public bool SetActiveScreen(int screenNumber)
    {
        var res = InitDisplay(screenNumber);
        // A negative status returns false at once and leaves _activeScreen and _rCoreSize
        // unchanged.
        if (GetInitStatus() < 0)
            return false;

        // Blocks the calling thread for up to ten 100 ms waits, about one second, while the status
        // is zero. If it is still zero afterwards, the method goes on anyway.
        var attempts = 10;
        while (attempts-- > 0 && GetInitStatus() == 0)
            Task.Delay(100).Wait();

        if (res) // preserve previously set screen if init failed
            _activeScreen = screenNumber;

        _rCoreSize = GetRCoreScreenSize();

        return res;
    }

    public void StartStreaming()
    {
        NeedFrames(true);
    }

    public void StopStreaming()
    {
        NeedFrames(false);
    }

    public void ShowCursor()
    {
        SetConfigProperty("cursor", "1");
    }

    public void HideCursor()
    {
        SetConfigProperty("cursor", "0");
    }

    public void SetStreamSize(Size size)
    {
        SetStreamSizeInternal(size.Width, size.Height);
    }

    public DisplayInfo[] GetAllScreens()
    {
        // IsActive compares each display's position in Screen.AllScreens, taken before sorting,
        // with _activeScreen. DPI is left at 0. Sorting by top, then left, orders screens at
        // (1920,0) and (0,-1080) as the one at top -1080 first.
        return Screen.AllScreens
            .Select((screen, index) => new DisplayInfo(screen.DeviceName,
                new RCoreSize(screen.Bounds.Size.Width, screen.Bounds.Size.Height, 0, 0, screen.Bounds.Left,
                    screen.Bounds.Top), screen.BitsPerPixel, screen.Primary, index == _activeScreen))
            .OrderBy(x => x.Size.Top)
            .ThenBy(x => x.Size.Left)
            .ToArray();
    }

    public int GetScreenCount(bool force)
    {
        return GetScreenCountInternal(force);
    }

    public RCoreSize GetRCoreSize()
    {
        return _rCoreSize;
    }

    private RCoreSize GetRCoreScreenSize()
    {
        var width = 0;
        var height = 0;
        var dpiX = 0;
        var dpiY = 0;
        var left = 0;
        var top = 0;
        // All six values start at zero before the native call fills them.
        GetScreenSizeInternal(ref width, ref height, ref dpiX, ref dpiY, ref left, ref top);
        return new RCoreSize(width, height, dpiX, dpiY, left, top);
    }

    public void Dispose()
    {
        CloseInternal();
    }

    private Func<ScreenFrame, Task>? _frameHandler;

    // array pool for reduce unnecessary allocations
    private readonly ArrayPool<byte> _arrayPool = ArrayPool<byte>.Create();

    // --- handlers ------------------------------------------------------------
    private async void FrameReadyHandler(nint frameDataPtr, int length, bool isKeyFrame)
    {
        // Drops null or empty frames before any buffer is rented.
        if (frameDataPtr == IntPtr.Zero || length <= 0) return;

        // Each frame rents its own buffer and returns it once its handler is done, as a handler may
        // still be at work when the next frame arrives.
        var frameBuffer = _arrayPool.Rent(length);

        // Rent can return a larger array than requested, so the Memory is cut to exactly length
        // bytes.
        var frameData = new Memory<byte>(frameBuffer, 0, length);

        // Copy native memory to managed buffer
        Marshal.Copy(frameDataPtr, frameBuffer, 0, length);

        try
        {
            // Before Init stores a handler, the frame is still copied and its buffer returned
            // unused.
            if (_frameHandler != null)
                await _frameHandler.Invoke(new ScreenFrame(frameData, new ScreenFrameInfo(isKeyFrame)));
        }
        catch (Exception e)
        {
            // Nothing awaits this handler, so a failed frame is logged here and the next one goes on.
            _logger.LogError(e, "Frame handler failed");
        }
        finally
        {
            // The buffer goes back to the pool once the handler's task completes, so a handler
            // must not keep the frame's Memory past that point.
            _arrayPool.Return(frameBuffer);
        }
    }

    private void LogHandler(string message, int logLevel)
    {
        // The native level is cast straight to LogLevel, so its numbers map by value, for example
        // 2 to Information and 4 to Error.
        _logger.Log((LogLevel)logLevel, message);
    }
}
