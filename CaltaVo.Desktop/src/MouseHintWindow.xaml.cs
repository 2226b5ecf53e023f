using System;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using CaltaVo.Api;

public partial class OverlayWindow : Window, IDisposable
{
    internal Path IndicatorPath;
    private readonly object? _color;
    private readonly string[] colors = { "#0e73d3" ,"Red", "OrangeRed", "Orange", "Green" };

    private readonly CancellableDelay? timer = new CancellableDelay(2000);
    public OverlayWindow(int idx)
    {
        InitializeComponent();
        Topmost = true;
        _color = new BrushConverter().ConvertFrom(colors[idx % colors.Length]);
        IndicatorPath.Fill = (_color as Brush) ?? new SolidColorBrush(Color.FromRgb(0x08, 0x7e, 0xd5));
    }
    public void Move(double x, double y)
    {
        this.SetPosition(x, y);
        IndicatorPath.Opacity = 0;
        Show();
        Hide();
        IndicatorPath.Opacity = 1;
    }
    internal void SetPosition(double x, double y)
    {
        Left = x;
        Top = y;
    }
    public void StartBlinking()
    {
        Show();
        if (timer == null)
        {
            return;
        }
        timer.RunAfterDelayAsync(() => Dispatcher.BeginInvoke(new Action(ResetIndicator)));
    }
    public void ResetIndicator()
    {
        Hide();
        UpdateFillForEvent(MouseEventType.ButtonUp);
    }
    public void UpdateFillForEvent(MouseEventType mouseEventType)
    {
            Brush brush = IndicatorPath.Fill;
            switch (mouseEventType)
            {
                case MouseEventType.ButtonDown:
                    brush = (new BrushConverter().ConvertFrom("Red") as Brush) ?? new SolidColorBrush(Color.FromRgb(0x08, 0x7e, 0xd5));
                    break;
                case MouseEventType.ButtonUp:
                    brush = (_color as Brush) ?? new SolidColorBrush(Color.FromRgb(0x08, 0x7e, 0xd5));
                    break;
                default:
                    brush = IndicatorPath.Fill;
                    break;
            }
            IndicatorPath.Fill = brush;

    }
    public void Dispose()
    {
        ResetIndicator();
        timer?.CancelDelay();
        Close();
    }
}
partial class OverlayWindow : System.Windows.Markup.IComponentConnector
{
    private bool _contentLoaded;

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.9.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocater = new System.Uri("/DradeZo;component/gui/client/mousehintwindow.xaml", System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.9.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        if (connectionId == 1)
        {
            this.IndicatorPath = ((System.Windows.Shapes.Path)(target));
            return;
        }
        _contentLoaded = true;
    }
}
