using System.Windows;

/// <summary>
/// Shows a file transfer's title, file name and progress, with a cancel button.
/// </summary>
internal partial class TransferWindow : Window
{
    public TransferWindow()
    {
        InitializeComponent();
    }
}
