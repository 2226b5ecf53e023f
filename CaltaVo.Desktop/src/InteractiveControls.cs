/// <summary>
/// Implements IMessageDialog with a Windows Forms message box. Show converts the caller's button
/// and icon enums into Windows Forms values through the two mapping helpers, opens the box, and
/// then passes the resulting DialogResult to ToBool. An enum value outside the listed cases throws
/// ArgumentOutOfRangeException. For the inputs this happens before the box appears, and for the
/// result it happens after the box closes.
/// </summary>
internal class InteractiveControls : IMessageDialog
{
    public bool? Show(string text, string caption, MessageButtons buttons, MessageIcon icon)
    {
        // ServiceNotification asks Windows to show the box on the active desktop, and Button1
        // makes the first button the default.
        var dialogResult = System.Windows.Forms.MessageBox.Show(
            text, 
            caption, 
            GetMessageBoxButtons(buttons), 
            GetMessageBoxIcon(icon), 
            System.Windows.Forms.MessageBoxDefaultButton.Button1, 
            System.Windows.Forms.MessageBoxOptions.ServiceNotification);

        return ToBool(dialogResult);
    }

    /// <summary>
    /// Affirmative buttons (OK, Retry, Yes) give true, negative ones (Cancel, Abort, No) give
    /// false, and None or Ignore give null. For example, choosing Ignore in an AbortRetryIgnore box
    /// yields null, so callers must treat null as "no decision".
    /// </summary>
    private static bool? ToBool(System.Windows.Forms.DialogResult dialogResult)
    {
        return dialogResult switch
        {
            System.Windows.Forms.DialogResult.None => default,
            System.Windows.Forms.DialogResult.OK => true,
            System.Windows.Forms.DialogResult.Cancel => false,
            System.Windows.Forms.DialogResult.Abort => false,
            System.Windows.Forms.DialogResult.Retry => true,
            System.Windows.Forms.DialogResult.Ignore => default,
            System.Windows.Forms.DialogResult.Yes => true,
            System.Windows.Forms.DialogResult.No => false,
            _ => throw new System.ArgumentOutOfRangeException()
        };
    }

    private static System.Windows.Forms.MessageBoxButtons GetMessageBoxButtons(MessageButtons buttons)
    {
        return buttons switch
        {
            MessageButtons.OK => System.Windows.Forms.MessageBoxButtons.OK,
            MessageButtons.OKCancel => System.Windows.Forms.MessageBoxButtons.OKCancel,
            MessageButtons.AbortRetryIgnore => System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore,
            MessageButtons.YesNoCancel => System.Windows.Forms.MessageBoxButtons.YesNoCancel,
            MessageButtons.YesNo => System.Windows.Forms.MessageBoxButtons.YesNo,
            MessageButtons.RetryCancel => System.Windows.Forms.MessageBoxButtons.RetryCancel,
            _ => throw new System.ArgumentOutOfRangeException(nameof(buttons), buttons, null)
        };
    }

    /// <summary>
    /// Error maps to Hand, which is the Windows Forms name for the stop/error icon.
    /// </summary>
    private static System.Windows.Forms.MessageBoxIcon GetMessageBoxIcon(MessageIcon icon)
    {
        return icon switch
        {
            MessageIcon.None => System.Windows.Forms.MessageBoxIcon.None,
            MessageIcon.Error => System.Windows.Forms.MessageBoxIcon.Hand,
            MessageIcon.Question => System.Windows.Forms.MessageBoxIcon.Question,
            MessageIcon.Information => System.Windows.Forms.MessageBoxIcon.Information,
            MessageIcon.Warning => System.Windows.Forms.MessageBoxIcon.Warning,
            _ => throw new System.ArgumentOutOfRangeException(nameof(icon), icon, null)
        };
    }
}
