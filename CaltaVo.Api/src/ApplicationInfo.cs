namespace CaltaVo.Api;

/// <summary>
/// ControlMode here is the same type ChangeControlModeRequest sends, so reported and requested
/// modes match.
/// </summary>
public record ApplicationInfo(
    string Version,
    ControlMode ControlMode);
