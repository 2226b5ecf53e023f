using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CaltaVo;
using CaltaVo.Clipboard.Windows.Models;
using CaltaVo.Clipboard.Windows.Services;
using CaltaVo.Contracts.SignalR.Interfaces;
using CaltaVo.Desktop.ApplicationLayer.Configs;
using CaltaVo.Desktop.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

internal partial class LoginWindow : Window
{
    #region Private Members

    //Constructor object for injection
    private readonly IMessageDialog MessageDialog;

    //Loggger object for injection
    private readonly ILogger<LoginWindow> Logger;

    private readonly CancellationTokenSource TokenSource;

    //Object for configurations
    private readonly RootOptions Options;

    //View Model
    private readonly MainWindowViewModel MainVm;

    //Clipboard service
    private readonly IClipboardService ClipboardService;

    //Timer that hides the id after the window lost focus
    private readonly DispatcherTimer _hideTimer;
    #endregion Private Members

    #region Constructors

    /// <summary>
    /// Login view constructor.
    ///
    /// NOTE: DONOT TOUCH THE CONSTRUCTOR
    /// </summary>
    public LoginWindow(
        IOptions<RootOptions> rootOptions,
        MainWindowViewModel mainWindowVm,
        IClipboardService clipboardService,
        IMessageDialog messageDialog,
        ILogger<LoginWindow> logger,
        CancellationTokenSource cancellationTokenSource)
    {
        InitializeComponent();

        //Set dependency injection fields
        Options = rootOptions.Value;
        MainVm = mainWindowVm;
        ClipboardService = clipboardService;
        MessageDialog = messageDialog;
        Logger = logger;
        TokenSource = cancellationTokenSource;

        // Bindings resolve against MainVm from this point on.
        DataContext = MainVm;

        // The 5 second interval is the delay between losing focus and hiding the id.
        _hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _hideTimer.Tick += HideTimer_Tick;
    }
    #endregion Constructors

    #region Event Handlers
    /// <summary>
    /// Connect to the server and hide the id.
    /// </summary>
    private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await MainVm.ConnectAsync(TokenSource.Token);
            // The id starts hidden once the connection succeeds.
            ShowPasswordBoxAndHideId();
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);

            // Application.Current or its MainWindow can be null, so the null-conditional calls
            // avoid a second exception here.
            System.Windows.Application.Current?.MainWindow?.Close();
        }
    }

    /// <summary>
    /// Drag window.
    /// </summary>
    private async void LoginWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // DragMove is queued behind the current mouse event. It throws when the left button is
            // no longer pressed, which the catch absorbs.
            await Dispatcher.BeginInvoke(new Action(DragMove));
        }
        catch (Exception)
        {
            //ignore drag move exceptions.
        }
    }

    /// <summary>
    /// Set the secret key and copy the connection link to the clipboard.
    /// </summary>
    /// <param name="sender">The object that invoke this event.</param>
    /// <param name="e">The mouse button event args.</param>
    private async void LoginButton_Click(object sender, MouseButtonEventArgs e)
    {
        try
        {
            //Take the secret key from the id text box if it is visible.
            var newSecretKey = idTextBox.Visibility == Visibility.Visible ? idTextBox.Text : passwordBox.Password;
            await ChangeSecretKey(newSecretKey);

            // Reached even when ChangeSecretKey rejected the key, so the link is copied whenever
            // the client is connected.
            if (MainVm.ConnectionState != ConnectionState.Connected)
            {
                return;
            }

            // Falls back to a fixed address when FrontendUrl is not configured.
            var currentAddress = string.IsNullOrEmpty(Options.FrontendUrl) ? "https://frontend.example/" : Options.FrontendUrl;
            // The link is the base address, then the participant path resource, then the current
            // id.
            var url = currentAddress + CaltaVo.Desktop.Properties.Resources.Chat_MainParticipant + MainVm.Id;
            ClipboardService.SetClipboard(ClipboardModel.CreateTextClipboard(url));
            MainVm.NotifyLinkCopied();
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);
        }
    }

    /// <summary>
    /// Change the secret key.
    /// </summary>
    /// <param name="newSecretKey">The new secret key.</param>
    private async Task ChangeSecretKey(string newSecretKey)
    {
        //The secret key should be empty or between 6 and 32 characters long.
        var length = newSecretKey.Length;
        // Empty is accepted (0 gives false), 1 to 5 characters are rejected, 6 to 32 pass and 33
        // or more are rejected. For example, a length of 4 gives 4 > 0, which is invalid.
        var isInvalid = length < MainWindowViewModel.MinSecretKeyLength ? length > 0 : length > MainWindowViewModel.MaxSecretKeyLength;
        if (isInvalid)
        {
            var secretKeyLowerBoundMessage = CaltaVo.Desktop.Properties.Resources.MessageDialog_MinSecretKeyLength_Message;
            var secretKeyLowerBoundCaption = CaltaVo.Desktop.Properties.Resources.MessageDialog_MinSecretKeyLength_Caption;
            MessageDialog.Show(secretKeyLowerBoundMessage, secretKeyLowerBoundCaption, MessageButtons.OK, MessageIcon.Warning);
            return;
        }

        //Try to set the secret key.
        await MainVm.TrySetSecretKey(newSecretKey);
    }

    /// <summary>
    /// Switch between the id text box and the password box.
    /// </summary>
    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        //If the ID is visible then password key text box should be visible
        if (idTextBox.Visibility == Visibility.Visible)
        {
            ShowPasswordBoxAndHideId();
        }
        else
        {
            ShowIdAndHidePasswordBox();
        }
    }

    /// <summary>
    /// Keep the id text box in sync with the password box.
    /// </summary>
    private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // The inequality check stops this handler and Id_OnTextChanged from setting each other's
        // value back and forth.
        if (idTextBox.Text != passwordBox.Password)
        {
            idTextBox.Text = passwordBox.Password;
        }
    }

    /// <summary>
    /// Change secret key on enter
    /// </summary>
    private async void PasswordTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            await ChangeSecretKey(passwordBox.Password);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);
        }
    }

    /// <summary>
    /// Change secret key on enter
    /// </summary>
    private async void Id_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            await ChangeSecretKey(((TextBox)sender).Text);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);
        }
    }

    /// <summary>
    /// Change id when the text changes and keep the password box in sync
    /// </summary>
    private async void Id_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // Text changes made before the connection completes neither change the id nor sync the
            // password box.
            if (MainVm.ConnectionState != ConnectionState.Connected)
            {
                return;
            }

            var id = ((TextBox)sender).Text;
            if (id != MainVm.Id)
            {
                // This is the same token source that ConnectAsync uses, so cancelling it stops
                // both.
                var token = TokenSource.Token;
                await MainVm.ChangeIdAsync(token);
            }

            // Assigning only when the values differ keeps the PasswordChanged handler from writing
            // the same text back.
            if (passwordBox.Password != idTextBox.Text)
            {
                passwordBox.Password = idTextBox.Text;
            }
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);
        }
    }

    /// <summary>
    /// Send the dropped files.
    /// </summary>
    private async void Window_Drop(object sender, DragEventArgs e)
    {
        try
        {
            // GetData returns null when the drop holds no files, for example dragged text.
            var files = (string[]?)e.Data.GetData(DataFormats.FileDrop);
            if (files == null)
            {
                return;
            }

            await MainVm.SendFilesAsync(files);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, CaltaVo.Desktop.Properties.Resources.LogErrorPostfix);
        }
    }

    /// <summary>
    /// Stop hiding the id when the window gets focus again.
    /// </summary>
    private void LoginWindow_Activated(object sender, EventArgs e)
    {
        // Returning to the window within the 5 seconds cancels the pending hide, so the id stays
        // visible.
        _hideTimer.Stop();
    }

    /// <summary>
    /// After lost focus, hide the id after 5 seconds.
    /// </summary>
    private void LoginWindow_Deactivated(object sender, EventArgs e)
    {
        // The timer only runs while the id is showing, so there is nothing to hide otherwise.
        if (idTextBox.Visibility == Visibility.Visible)
        {
            _hideTimer.Start();
        }
    }

    /// <summary>
    /// Hide the id.
    /// </summary>
    private void HideTimer_Tick(object sender, EventArgs e)
    {
        // DispatcherTimer repeats every interval until stopped, so it is stopped so that it hides
        // the id once.
        _hideTimer.Stop();
        ShowPasswordBoxAndHideId();
    }
    #endregion Event Handlers

    #region Private Methods

    /// <summary>
    /// Show user id text box and hide password text box
    /// </summary>
    private void ShowIdAndHidePasswordBox()
    {
        idTextBox.Visibility = Visibility.Visible;
        // Hidden keeps the control's layout space, so swapping the two boxes does not shift the
        // layout.
        passwordBox.Visibility = Visibility.Hidden;
        // Setting Text raises Id_OnTextChanged.
        idTextBox.Text = passwordBox.Password;
        MainVm.IdIsVisible = true;
    }

    /// <summary>
    /// Show user password text box and hide id text box
    /// </summary>
    private void ShowPasswordBoxAndHideId()
    {
        idTextBox.Visibility = Visibility.Hidden;
        passwordBox.Visibility = Visibility.Visible;
        // Setting Password raises PasswordChanged.
        passwordBox.Password = idTextBox.Text;
        MainVm.IdIsVisible = false;
    }

    #endregion Private Methods
}
