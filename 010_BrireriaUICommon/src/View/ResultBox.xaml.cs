/*
 * Shows a short toast popup with a message, an icon and colors chosen by the result kind, and
 * closes it after a given number of seconds. Callers use the shared Instance, created on first
 * read. That same read loads the six static border and background brushes from the resource
 * dictionary. ShowResult moves the call onto the UI thread. ShowMessage then anchors the popup to
 * the given element, window or main window, fills it and starts the timer. The timer's tick hides
 * the popup again.
 */
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Enum;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// ResultBox.xaml 的交互逻辑
    /// </summary>
    public partial class ResultBox : UserControl
    {
        /// <summary>
        /// Double-checked creation. Once the instance exists, the unlocked read returns at once.
        /// Inside the lock the brushes are loaded as well, so the call that creates the instance
        /// also fills them.
        /// </summary>
        public static ResultBox Instance
        {
            get
            {
                if (_instance is not null)
                    return _instance;

                lock (InstanceLock)
                {
                    _instance ??= new ResultBox();

                    SuccessBorderColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(SuccessBorderColor));
                    WarnBorderColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(WarnBorderColor));
                    ErrorBorderColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(ErrorBorderColor));
                    SuccessBackColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(SuccessBackColor));
                    WarnBackColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(WarnBackColor));
                    ErrorBackColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(nameof(ErrorBackColor));
                }
                return _instance;
            }
        }

        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Static brushes shared by every instance. They are assigned only inside the Instance
        /// getter.
        /// </summary>
        private static SolidColorBrush? SuccessBorderColor;
        private static SolidColorBrush? WarnBorderColor;
        private static SolidColorBrush? ErrorBorderColor;

        private static SolidColorBrush? SuccessBackColor;
        private static SolidColorBrush? WarnBackColor;
        private static SolidColorBrush? ErrorBackColor;

        private static readonly object InstanceLock = new();
        private static ResultBox? _instance;
        public ResultBox()
        {
            InitializeComponent();
            // The timer gets no interval here; ShowMessage sets it before each start. The tick
            // handler closes the popup and stops the timer, so it fires once per message.
            _timer = new();
            _timer.Tick += (s, e) =>
            {
                Hide();
            };
        }

        private void Hide()
        {
            pop.IsOpen = false;
            _timer.Stop();
        }

        /// <summary>
        /// Can be called from a background thread. The call is passed to the application dispatcher
        /// with a blocking Invoke, so the caller waits until the popup has been opened.
        /// </summary>
        public void ShowResult(string tip, ResultType result, int second = 3, Window? ownerWindow = null, UIElement? placementTarget = null)
        {
            // 确保在UI线程上执行
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowMessage(tip, result, second, ownerWindow, placementTarget);
                });
                return;
            }

            ShowMessage(tip, result, second, ownerWindow, placementTarget);
        }

        private void ShowMessage(string tip, ResultType result, int second, Window? ownerWindow = null, UIElement? placementTarget = null)
        {
            // A null or empty tip opens nothing. A popup already showing is left to its running
            // timer.
            if (String.IsNullOrEmpty(tip)) return;

            // The most specific anchor wins: the placement target, then the owner window, then the
            // main window.
            var target = placementTarget ?? ownerWindow ?? Application.Current.MainWindow as UIElement;//传下来的父项
            pop.PlacementTarget = target;
            if (placementTarget is not null)
            {
                pop.Placement = PlacementMode.Center;
                if (placementTarget is FrameworkElement fe)
                {
                    // Center placement lines up the popup's center with the target's center. This
                    // offset lifts it to 40 units below the target's top edge; for example, a
                    // 600-high target gives -300 + 40 = -260.
                    pop.VerticalOffset = -fe.ActualHeight / 2 + 40;
                }
                else
                {
                    pop.VerticalOffset = 0;
                }
            }
            else if (ownerWindow is not null)
            {
                pop.Placement = PlacementMode.Center;
                pop.VerticalOffset = -ownerWindow.ActualHeight / 2 + 40;
            }
            else
            {
                pop.Placement = PlacementMode.Center;
                // With no main window, a height of 1366 is assumed. A 900-high main window gives
                // 450 - 140 = 310, so the popup center sits 140 units below the window's top.
                double mainWindowHeight = (Application.Current.MainWindow?.ActualHeight ?? 1366) / 2;
                double showHeight = mainWindowHeight - 140;
                pop.VerticalOffset = -showHeight;
            }

            SetText(tip);
            switch (result)
            {
                case ResultType.Success:
                    Image.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("Common_DrawingSuccessImage"); ;
                    ResultTip.Background = SuccessBackColor;
                    ResultTip.BorderBrush = SuccessBorderColor;
                    break;
                case ResultType.Warning:
                    Image.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("Common_DrawingWarnImage");
                    ResultTip.Background = WarnBackColor;
                    ResultTip.BorderBrush = WarnBorderColor;
                    break;
                case ResultType.Error:
                    Image.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("Common_DrawingErrorImage");
                    ResultTip.Background = ErrorBackColor;
                    ResultTip.BorderBrush = ErrorBorderColor;
                    break;
                // Wait has its own icon but reuses the warning colors. A value outside these four
                // cases keeps the icon and colors of the previous message.
                case ResultType.Wait:
                    Image.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("Common_DrawingWaitImage");
                    ResultTip.Background = WarnBackColor;
                    ResultTip.BorderBrush = WarnBorderColor;
                    break;
            }
            pop.IsOpen = true;
            // The interval comes from the second argument and is set before starting, so each
            // message gets its own display time.
            _timer.Interval = TimeSpan.FromSeconds(second);
            _timer.Start();
        }
        private void SetText(string textString)
        {
            // ShowMessage already runs on the UI thread, so this Invoke runs the assignment
            // directly.
            Application.Current.Dispatcher.Invoke(() =>
            {
                txtMessage.Text = textString;
            });
        }
    }
}
