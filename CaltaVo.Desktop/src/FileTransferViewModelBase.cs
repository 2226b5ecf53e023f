using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;

internal abstract class FileTransferViewModelBase : BindableBase
{
    protected readonly IRemoteSessionHub _hubClient;
    protected readonly string WebId;
    protected readonly ILogger Logger;
    protected readonly CancellationTokenSource _cts;
    private readonly TransferWindow _view;
    private string _fileName = string.Empty;
    private double _maxProgressValue = 1;
    private double _progressValue = 0;
    private string _windowTitle;
    public event EventHandler<Guid?>? GroupIdChanged;
    public Guid? GroupId { get; set; }

    protected FileTransferViewModelBase(IRemoteSessionHub hubClient, string webId, ILogger logger)
    {
        _hubClient = hubClient;
        WebId = webId;
        Logger = logger;
        _cts = new CancellationTokenSource();
        _view = new TransferWindow { DataContext = this };
        _view.Closing += View_Closing;
        CancelCommand = new DelegateCommand(CancelCommand_Handler);
    }
    
    public string FileName
    {
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }
    
    public double MaxProgressValue
    {
        get => _maxProgressValue;
        set => SetProperty(ref _maxProgressValue, value);
    }
    
    public double ProgressValue
    {
        get => _progressValue;
        set => SetProperty(ref _progressValue, value);
    }
    
    public string WindowTitle
    {
        get => _windowTitle;
        protected set => _windowTitle = value;
    }

    public ICommand CancelCommand { get; }

    public void ShowWindow()
    {
        _view.Show();
    }

    public void StartTransfer()
    {
        CancelCommand_Handler();
    }

    /// <summary>
    /// Async void, so the command caller never awaits this; GroupIdChanged fires only after
    /// TransferAsync completes.
    /// </summary>
    private async void CancelCommand_Handler()
    {
        _view.Hide();
        _cts.Cancel();
        await TransferAsync();
        // Raised with a null sender; subscribers read the group from the argument, which may be
        // null.
        GroupIdChanged?.Invoke(null, GroupId);
    }

    private async void View_Closing(object? sender, CancelEventArgs e)
    {
        // Closing is always vetoed and the window only hidden, keeping this handler attached for
        // later closes.
        e.Cancel = true;
        _view.Hide();
        // Skips the server call and group report when a cancel already ran.
        if (_cts.IsCancellationRequested is false)
        {
            _cts.Cancel();
            await TransferAsync();
            GroupIdChanged?.Invoke(null, GroupId);
        }
    }
    
    protected abstract Task TransferAsync();
}
