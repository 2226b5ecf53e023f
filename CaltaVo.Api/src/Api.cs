/*
 * Records carrying mouse, keyboard and file-upload data. The three stream-part records implement
 * IWebStreamPart by mapping its WebId onto their own positional WebId. The request and response
 * records implement the hub request and response interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// SpecialKeys and Scroll are optional, defaulting to the enum's zero value and null.
/// </summary>
public record MouseEvent(string WebId, MouseEventType Type, MousePosition AbsolutePosition, MousePosition? RelativePosition, ScreenSize? ControlSize, int ButtonNumber, MouseButtons PressedButtons, SpecialKeys SpecialKeys = default, double? Scroll = null) : IWebStreamPart
{
    /// <summary>
    /// The explicit interface property reads and init-sets the record's own WebId, so both views
    /// always hold one value.
    /// </summary>
    string IWebStreamPart.WebId
    {
        get => WebId;
        init => WebId = value;
    }
}

public record MousePosition(int X, int Y)
{
}

public record KeyboardEvent(string WebId, KeyboardEventType Type, string Key, string Code, int KeyCode, bool Repeat, double Timestamp, SpecialKeys SpecialKeys) : IWebStreamPart
{
    string IWebStreamPart.WebId
    {
        get => WebId;
        init => WebId = value;
    }
}

public record UploadFilePart(string WebId, Guid GroupId, byte[] Data, long Offset, UploadFileInfo FileInfo) : IWebStreamPart
{
    string IWebStreamPart.WebId
    {
        get => WebId;
        init => WebId = value;
    }
}

public record UploadFilesRequest(Guid GroupId, UploadFileInfo[] Files, MousePosition? MousePosition) : IHubRequest
{
}

public record UploadFilesResponse(UploadFileInfo[] Files) : IHubResponse
{
}
