using System;
using CaltaVo.Contracts.SignalR.Models;

namespace CaltaVo.Api;

/// <summary>
/// One encoded frame of the screen stream.
/// </summary>
public record VideoFrame(Memory<byte> Data, FrameInfo Info) : IStreamPart;

public record FrameInfo(bool IsKeyFrame);
