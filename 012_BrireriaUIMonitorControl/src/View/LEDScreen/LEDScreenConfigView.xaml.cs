/*
 * Code-behind for the LED screen configuration page that turns pointer, focus and key events into
 * calls on its view model and that view model's MainViewMode. Arrow keys use a key-repeat scheme:
 * a press runs one step at once, a 500 ms timer then hands over to a 100 ms repeat timer, and
 * releasing the same key stops both. Port clicks select master or cascade ports, receiver grid
 * focus changes are forwarded, and the port list is re-rendered whenever the app theme changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.LEDScreen;
using Window = System.Windows.Window;
using Config;
using Brireria.Base.FrameRouter.Attributes;

// ReSharper disable RedundantExtendsListEntry

namespace Brireria.UI.MonitorControl.View.LEDScreen;

/// <summary>
/// LED屏配置View
/// </summary>
[InjectViewModel(typeof(LEDScreenConfigViewMode))]
[RequiresAuth(typeof(Brireria.UI.Common.ViewModel.HighLoginAuthAction))]
public partial class LEDScreenConfigView : LifecyclePage
{
    /// <summary>
    /// 构造方法
    /// </summary>
    public LEDScreenConfigView()
    {
        this.InitializeComponent();

        // Delay before auto-repeat starts; its single tick starts the repeat timer.
        _initialDelayTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500),
        };
        _initialDelayTimer.Tick += InitialDelayTimer_Tick;

        // Repeats the held key's step every 100 ms; holding an arrow for one second gives the
        // first step at 0 ms plus repeats at 600, 700, 800, 900 and 1000 ms.
        _repeatTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(100),
        };
        _repeatTimer.Tick += RepeatTimer_Tick;

        CommonAppConfig.AppThemeTypeChanged += OnAppThemeTypeChanged;
    }

    private DispatcherTimer _initialDelayTimer;
    private DispatcherTimer _repeatTimer;
    /// <summary>
    /// Arrow key being repeated; reset to Key.None when that key is released.
    /// </summary>
    private Key _pressedKey;
    private bool _isInitialDelay = true;



    private const double AspectRatio = 1.4;
    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is Grid gird)
        {
            // Keeps width to height at 1.4 to 1, e.g. 700 px wide gives 500 px tall.
            gird.Height = gird.ActualWidth / AspectRatio;
        }
    }

    /// <summary>
    /// 主端口点击事件
    /// </summary>
    private void MasterPort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var port = (sender as Border)?.DataContext as PortUIMode;
        if (port is null || (this.DataContext as LEDScreenConfigViewMode) is not { } vm)
            return;
        // Flags the selection as a click before updating it; true marks a master port.
        vm.MainViewMode!.IsClickPort = true;
        vm.PortSelectedUpdate(port, true);
    }

    /// <summary>
    /// 级联端口点击事件
    /// </summary>
    private void SlavePort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Cascade port selection passes false and leaves IsClickPort unchanged.
        var port = (sender as Border)?.DataContext as PortUIMode;
        (this.DataContext as LEDScreenConfigViewMode)!.PortSelectedUpdate(port, false);
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the third entry (index 2) shows the test label and its control.
        if (displayControl.SelectedIndex == 2)
        {
            testlable.Visibility = test.Visibility = Visibility.Visible;
        }
        else
        {
            testlable.Visibility = test.Visibility = Visibility.Collapsed;
        }
    }

    private void LifecyclePage_KeyUp(object sender, KeyEventArgs e)
    {
        // Stops repeating only when the released key is the repeating one, but every key-up is
        // marked handled.
        if (e.Key == _pressedKey && _repeatTimer.IsEnabled)
        {
            _repeatTimer.Stop();
        }
        e.Handled = true;
    }

    private void Operate(Key key)
    {
        // Each step is passed to MainViewMode along with the arrow key.
        if (DataContext is not LEDScreenConfigViewMode vm) return;
            vm.MainViewMode!.SetBlankWithKey(key);
    }

    private void tipImg_MouseEnter(object sender, MouseEventArgs e)
    {
        // The tip popup opens on hover and closes through its button or a click on the tip image.
        popupTest.IsOpen = true;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        popupTest.IsOpen = false;
    }

    private void tipImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        popupTest.IsOpen = false;
    }

    private void page_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var isArrowKey = e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up;
        if (!isArrowKey)
            return;
        // 根据按键状态进行处理
        if (e.Key != _pressedKey || (!_initialDelayTimer.IsEnabled && !_repeatTimer.IsEnabled))
        {
            // A new key, or the same key after both timers have stopped, starts a fresh cycle;
            // key-down events the system repeats for a held key fall through, so only the timers
            // set the pace.
            _pressedKey = e.Key;
            _isInitialDelay = true;

            Operate(_pressedKey);

            _initialDelayTimer.Start();
            // Switching from one arrow to another goes back to the initial delay instead of
            // repeating at once.
            _repeatTimer.Stop();
        }

        // Arrow presses are always consumed, so focused controls do not also react to them.
        e.Handled = true;
    }

    private void RepeatTimer_Tick(object sender, EventArgs e)
    {
        Operate(_pressedKey);
    }

    private void page_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        var isArrowKey = e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up;
        if (!isArrowKey)
            return;
        // 只有当松开的是当前记录的按键时才处理
        if (e.Key == _pressedKey)
        {
            // Releasing a key other than the current one leaves the repeat running for the newer
            // key.
            _initialDelayTimer.Stop();
            _repeatTimer.Stop();
            _pressedKey = Key.None; // 重置已按下的键状态
        }
    }

    private void InitialDelayTimer_Tick(object sender, EventArgs e)
    {
        // One-shot: the delay fires once and then leaves the pace to the repeat timer.
        _initialDelayTimer.Stop();
        _isInitialDelay = false; // 结束初始延迟阶段

        _repeatTimer.Start();
    }

    private void ReceiverGridCol_GotFocus(object sender, RoutedEventArgs e)
    {
        (DataContext as LEDScreenConfigViewMode)?.MainViewMode!.NotifyReceiverGridColGotFocus();
    }

    /// <summary>
    /// 当接收卡参数（列）输入控件失去焦点时
    /// </summary>
    private void ReceiverGridCol_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is not LEDScreenConfigViewMode vm)
            return;
        // Lost-focus handling only runs while IsMonitoringNoLedOut is true.
        if (!vm.MainViewMode!.IsMonitoringNoLedOut)
            return;
        // Queued at Background priority so it runs after the focus change and the pending input
        // and binding work have been processed.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            vm.MainViewMode.ApplyReceiverGridColLostFocus();
        });
    }

    /// <summary>
    /// 当接收卡参数（行）输入控件获得焦点时
    /// </summary>
    private void ReceiverGridRow_GotFocus(object sender, RoutedEventArgs e)
    {
        (DataContext as LEDScreenConfigViewMode)?.MainViewMode!.NotifyReceiverGridRowGotFocus();
    }

    /// <summary>
    /// 当接收卡参数（行）输入控件失去焦点时
    /// </summary>
    private void ReceiverGridRow_LostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is not LEDScreenConfigViewMode vm)
            return;
        if (!vm.MainViewMode!.IsMonitoringNoLedOut)
            return;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            vm.MainViewMode.ApplyReceiverGridRowLostFocus();
        });
    }

    private void OnAppThemeTypeChanged(object? s, AppThemeType e)
    {
        // Refreshing regenerates the port item containers so they pick up resources that depend on
        // the theme.
        PortItemsControl?.Items?.Refresh();
    }
}
