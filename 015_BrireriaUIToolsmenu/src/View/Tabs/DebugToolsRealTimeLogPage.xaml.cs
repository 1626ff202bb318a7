/*
 * Shows the real-time log as a console-styled rich text box and keeps its scroll position sensible
 * while the view model's log changes. Each time the text box loads, the page resets the view
 * model's real-time log state and clears its logs. It then subscribes to two view model events: a
 * FormattedLogDocument change swaps in the new document and restores top or bottom scrolling, and
 * LogAppended follows new lines only when the view was already at the bottom. Both subscriptions
 * are held in fields so that DetachViewModelHandlers can remove exactly those delegates on unload
 * or before resubscribing.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Toolsmenu.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.UI.Toolsmenu.View.Tabs
{
    /// <summary>
    /// DebugToolsRealTimeLogPage.xaml 的交互逻辑
    /// </summary>
    public partial class DebugToolsRealTimeLogPage : LifecyclePage
    {
        /// <summary>
        /// 滚动位置枚举
        /// </summary>
        private enum ScrollPosition
        {
            Top,
            Bottom,
            Middle
        }

        /// <summary>
        /// View model whose events are currently subscribed; null means nothing is attached.
        /// </summary>
        private DebugToolsViewModel _subscribedViewModel;
        /// <summary>
        /// Kept so the same delegate instance can be removed with -=.
        /// </summary>
        private PropertyChangedEventHandler _formattedLogDocumentChangedHandler;
        /// <summary>
        /// Set only in LogRichTextBox_Loaded, so it is null before the first load.
        /// </summary>
        private Action _scrollOnLogAppended;

        public DebugToolsRealTimeLogPage(DebugToolsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Unloading stops the view model's events from reaching this page; the next Loaded
            // subscribes again.
            LogRichTextBox.Unloaded += (s, e) => DetachViewModelHandlers();
        }

        private void DetachViewModelHandlers()
        {
            // Safe to call repeatedly, because after the first call the field is null and the
            // method returns early.
            if (_subscribedViewModel == null)
                return;
            _subscribedViewModel.PropertyChanged -= _formattedLogDocumentChangedHandler;
            _subscribedViewModel.LogAppended -= ViewModel_LogAppended;
            _subscribedViewModel = null;
        }

        private void ViewModel_LogAppended(object sender, EventArgs e)
        {
            // Does nothing if the page has never loaded, because the action is still null.
            _scrollOnLogAppended?.Invoke();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Only starts when the DataContext is still a DebugToolsViewModel.
            if (DataContext is DebugToolsViewModel vm)
            {
                vm.StartRealTimeLogCommand.Execute(null);
            }
        }

        private void LogRichTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // 禁用右键菜单，避免RichTextBox内部编辑操作
            e.Handled = true;
        }

        /// <summary>
        /// Runs on every load of the text box, so reset, clearing and subscription happen again
        /// each time the page is shown.
        /// </summary>
        private void LogRichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // 设置控制台背景和前景色
            LogRichTextBox.Background = new SolidColorBrush(Color.FromRgb(0, 0, 0)); // 黑色背景
            LogRichTextBox.Foreground = new SolidColorBrush(Color.FromRgb(192, 192, 192)); // 浅灰色文字

            if (DataContext is DebugToolsViewModel vm)
            {
                // 每次加载时重置状态，确保不会有旧的缓存数据
                vm.IsRealTimeLogRunning = false;
                vm.RealTimeLogPort = 8000;
                vm.RealTimeLogType = 0;
                vm.RealTimeLogSearchKeyword = string.Empty;
                
                // 清空所有实时日志数据和FlowDocument，确保每次进入页面都是干净的状态
                vm.ClearAllRealTimeLogs();

                // 订阅属性变化以处理FormattedLogDocument的更新
                DetachViewModelHandlers();
                // DetachViewModelHandlers has just run, so a repeated Loaded replaces the old
                // subscriptions instead of adding a second set.
                _subscribedViewModel = vm;
                _formattedLogDocumentChangedHandler = (s, args) =>
                {
                    if (args.PropertyName == nameof(DebugToolsViewModel.FormattedLogDocument))
                    {
                        // The position is read before the document is replaced, because the new
                        // content changes the extent; the restore waits for Loaded priority, after
                        // layout. A Middle position is left wherever the new document puts it.
                        var scrollPosition = GetScrollPosition(LogScrollViewer);
                        LogRichTextBox.Document = vm.FormattedLogDocument;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // 恢复滚动位置
                            ApplyScrollPosition(LogScrollViewer, scrollPosition);
                        }), System.Windows.Threading.DispatcherPriority.Loaded);
                    }
                };
                // Because the handler is stored in the field, DetachViewModelHandlers can remove
                // it later.
                vm.PropertyChanged += _formattedLogDocumentChangedHandler;
                
                // 订阅LogAppended事件，智能处理新日志滚动
                _scrollOnLogAppended = () =>
                {
                    // 在UI线程执行滚动逻辑
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // 检查是否在底部容差范围内（5像素）
                        var isAtBottom = GetScrollPosition(LogScrollViewer) == ScrollPosition.Bottom;
                        
                        // If the user has scrolled up to read older lines, new logs do not pull
                        // the view down.
                        if (isAtBottom)
                        {
                            // 用户在底部，自动滚动到新添加的日志
                            LogScrollViewer?.ScrollToEnd();
                        }
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                };
                // Subscribes through a named method rather than the lambda, so -= in
                // DetachViewModelHandlers matches it.
                vm.LogAppended += ViewModel_LogAppended;

                // 初始化显示富文本日志
                LogRichTextBox.Document = vm.FormattedLogDocument;
            }
        }

        /// <summary>
        /// Sorts the scroll offset into three bands with a 5 pixel margin. For example, with extent
        /// 1000 and viewport 400, maxOffset is 600: offset 597 gives Bottom, offset 3 gives Top,
        /// and offset 300 gives Middle. A null viewer gives Middle, so callers do no scrolling.
        /// </summary>
        private ScrollPosition GetScrollPosition(ScrollViewer scrollViewer)
        {
            if (scrollViewer == null)
                return ScrollPosition.Middle;

            var currentOffset = scrollViewer.VerticalOffset;
            var totalHeight = scrollViewer.ExtentHeight;
            var visibleHeight = scrollViewer.ViewportHeight;
            var maxOffset = totalHeight - visibleHeight;

            // Content that fits in the viewport counts as Bottom, so new lines keep being followed
            // once it starts to overflow.
            if (maxOffset <= 0)
                return ScrollPosition.Bottom; // 内容不足以滚动，视为在底部

            // 定义滚动阈值
            const double bottomThreshold = 5.0; // 底部容差
            const double topThreshold = 5.0; // 顶部容差

            // Top is tested first, so with a maxOffset of 4 an offset of 0 reports Top rather than
            // Bottom.
            if (currentOffset <= topThreshold)
                return ScrollPosition.Top;
            
            if (Math.Abs(currentOffset - maxOffset) < bottomThreshold)
                return ScrollPosition.Bottom;
            
            return ScrollPosition.Middle;
        }

        /// <summary>
        /// Only Top and Bottom move the viewer; Middle keeps the current offset.
        /// </summary>
        private void ApplyScrollPosition(ScrollViewer scrollViewer, ScrollPosition position)
        {
            if (scrollViewer == null)
                return;

            switch (position)
            {
                case ScrollPosition.Top:
                    scrollViewer.ScrollToTop();
                    break;
                case ScrollPosition.Bottom:
                    scrollViewer.ScrollToEnd();
                    break;
                case ScrollPosition.Middle:
                    // 中间位置不需要特殊处理，保持当前位置
                    break;
            }
        }
    }
}
