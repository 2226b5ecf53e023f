/// <summary>
/// Abstracts showing a message with a caption, a button set and an icon, returning a nullable bool
/// result.
/// </summary>
interface IMessageDialog
{
    bool? Show(string text, string caption, MessageButtons buttons, MessageIcon icon);
}

enum MessageButtons
{
    OK,
    OKCancel,
    AbortRetryIgnore,
    YesNoCancel,
    YesNo,
    RetryCancel
}

enum MessageIcon
{
    None,
    Information,
    Warning,
    Error,
    Question
}
