#nullable enable
using System.Globalization;
using System.Resources;

namespace CaltaVo.Desktop.Properties;

/// <summary>
/// The program's strings, read from Resources.resx.
/// </summary>
internal static class Resources
{
    internal static ResourceManager ResourceManager { get; } =
        new("CaltaVo.Desktop.Properties.Resources", typeof(Resources).Assembly);

    internal static CultureInfo? Culture { get; set; }

    internal static string LogErrorPostfix => ResourceManager.GetString("LogErrorPostfix", Culture)!;

    internal static string Chat_MainParticipant => ResourceManager.GetString("Chat_MainParticipant", Culture)!;

    internal static string MessageDialog_MinSecretKeyLength_Message => ResourceManager.GetString("MessageDialog_MinSecretKeyLength_Message", Culture)!;

    internal static string MessageDialog_MinSecretKeyLength_Caption => ResourceManager.GetString("MessageDialog_MinSecretKeyLength_Caption", Culture)!;

    internal static string ReceiveFilesWindow_WindowTitle => ResourceManager.GetString("ReceiveFilesWindow_WindowTitle", Culture)!;

    internal static string SendFilesWindow_WindowTitle => ResourceManager.GetString("SendFilesWindow_WindowTitle", Culture)!;

    internal static string Notice_LinkCopied => ResourceManager.GetString("Notice_LinkCopied", Culture)!;

    internal static string Notice_ClientConnected => ResourceManager.GetString("Notice_ClientConnected", Culture)!;
}
