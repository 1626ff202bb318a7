/*
 * Hosts a live log view for a view model and keeps the user's place while the log changes. When
 * the view model replaces its formatted document, the scroll state is read first and put back once
 * the new content is laid out. When lines are appended, the view follows them only while it is at
 * the bottom. Once the native window handle exists, the window asks DWM not to round its corners.
 * The title-bar buttons pass straight to the base window's handlers.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Toolsmenu.RealTimeLog.ViewModel;

namespace Brireria.UI.Toolsmenu.RealTimeLog.View;

public partial class RealTimeLogWindow : MaskWindow
{
    /// <summary>
    /// Native DWM call. The last argument is the byte size of the enum passed by reference, so
    /// sizeof(int) matches its int backing type.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute attribute, ref DwmWindowCornerPreference pvAttribute, int cbAttribute);

    /// <summary>
    /// A coarse place in the scroll viewer, read before a document swap and applied afterwards.
    /// </summary>
    private enum ScrollPosition
    {
        Top,
        Bottom,
        Middle
    }

    private enum DwmWindowAttribute
    {
        WindowCornerPreference = 33
    }

    private enum DwmWindowCornerPreference
    {
        Default = 0,
        DoNotRound = 1,
        Round = 2,
        RoundSmall = 3
    }
    
    protected override bool EnableWorkingAreaMaximize => true;
    protected override bool EnableMaximizeButtonVisualSync => true;
    protected override double TitleBarCaptionHeight => 32d;

    public RealTimeLogWindow(RealTimeLogWindowViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // The native handle only exists once SourceInitialized fires, so the corner preference
        // cannot be set in the constructor.
        SourceInitialized += OnSourceInitialized;
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        // Any exception from the native call is swallowed so the window still opens, and the
        // returned result code is not checked.
        try
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd != IntPtr.Zero)
            {
                var preference = DwmWindowCornerPreference.DoNotRound;
                DwmSetWindowAttribute(hwnd, DwmWindowAttribute.WindowCornerPreference, ref preference, sizeof(int));
            }
        }
        catch
        {
        }
    }


    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        HandleMinimizeClick();
    }

    private void OnMaximizeClick(object sender, RoutedEventArgs e)
    {
        HandleMaximizeClick();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        HandleCloseClick();
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        // The pattern match skips the command when DataContext is no longer this view model. The
        // command gets a null parameter.
        if (DataContext is RealTimeLogWindowViewModel viewModel)
        {
            viewModel.StartRealTimeLogCommand.Execute(null);
        }
    }

    private void LogRichTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Marking the event handled stops the RichTextBox from showing its default context menu.
        e.Handled = true;
    }

    private void LogRichTextBox_Loaded(object sender, RoutedEventArgs e)
    {
        LogRichTextBox.Background = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        LogRichTextBox.Foreground = new SolidColorBrush(Color.FromRgb(192, 192, 192));

        // If DataContext is not the view model, only the colours above are applied, with no
        // document and no event wiring.
        if (DataContext is not RealTimeLogWindowViewModel viewModel)
        {
            return;
        }

        // Only changes to FormattedLogDocument matter here. The position is read before the
        // document is swapped, because the new document changes the extent. It is applied at
        // Loaded priority so layout has measured the new content. A Middle position is left alone.
        viewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName != nameof(RealTimeLogWindowViewModel.FormattedLogDocument))
            {
                return;
            }

            var scrollPosition = GetScrollPosition(LogScrollViewer);
            LogRichTextBox.Document = viewModel.FormattedLogDocument;
            Dispatcher.BeginInvoke(() => ApplyScrollPosition(LogScrollViewer, scrollPosition), System.Windows.Threading.DispatcherPriority.Loaded);
        };

        // The bottom check runs at Loaded priority, after layout, and scrolls to the end only if
        // the viewer still measures as at the bottom.
        viewModel.LogAppended += (_, _) =>
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (GetScrollPosition(LogScrollViewer) == ScrollPosition.Bottom)
                {
                    LogScrollViewer?.ScrollToEnd();
                }
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        };

        // The first document is assigned after both handlers are attached.
        LogRichTextBox.Document = viewModel.FormattedLogDocument;
    }

    /// <summary>
    /// Uses a 5-unit tolerance. For example, with extent 1000 and viewport 400, maxOffset is 600.
    /// An offset of 3 gives Top, 597 gives Bottom and 300 gives Middle. A null viewer gives Middle,
    /// which ApplyScrollPosition ignores.
    /// </summary>
    private static ScrollPosition GetScrollPosition(ScrollViewer? scrollViewer)
    {
        if (scrollViewer == null)
        {
            return ScrollPosition.Middle;
        }

        var offset = scrollViewer.VerticalOffset;
        var maxOffset = scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
        // When the content fits the viewport, it counts as Bottom, so appended lines get followed.
        if (maxOffset <= 0)
        {
            return ScrollPosition.Bottom;
        }
        // Top is tested before Bottom. With maxOffset 4 and offset 2, the result is Top.
        if (offset <= 5.0)
        {
            return ScrollPosition.Top;
        }
        if (Math.Abs(offset - maxOffset) < 5.0)
        {
            return ScrollPosition.Bottom;
        }
        return ScrollPosition.Middle;
    }

    private static void ApplyScrollPosition(ScrollViewer? scrollViewer, ScrollPosition position)
    {
        if (scrollViewer == null)
        {
            return;
        }

        // Middle has no case, so the viewer keeps whatever offset it has after the new document.
        switch (position)
        {
            case ScrollPosition.Top:
                scrollViewer.ScrollToTop();
                break;
            case ScrollPosition.Bottom:
                scrollViewer.ScrollToEnd();
                break;
        }
    }
}
