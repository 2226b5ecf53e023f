using System;

namespace CaltaVo.InteractionService.Messages;

/// <summary>
/// A file announced before its parts arrive; Size is the full length in bytes.
/// </summary>
public record FileInfo(Guid Id, string Name, long Size);

/// <summary>
/// A piece of a file's data that starts at Offset.
/// </summary>
public record FilePart(FileInfo FileInfo, byte[] Data, long Offset);
