namespace CaltaVo.Api;

/// <summary>
/// Has no hub marker interface; it travels nested in DeviceInfoResponse.Screens, not alone.
/// </summary>
public record ScreenInfo(
    string DeviceName,
    ScreenSize Size,
    int BitsPerPixel,
    bool IsPrimary,
    bool IsActive);
