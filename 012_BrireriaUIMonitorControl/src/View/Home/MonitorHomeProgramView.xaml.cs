/*
 * Code-behind that passes the program grid's UI events to the MonitorHomeProgramViewModel held in
 * DataContext. A click reports the PlayListData stored in the clicked element's Tag. Losing focus
 * or pressing Enter starts a search. Scrolling down to the bottom of the grid asks for more items.
 * Every handler does nothing when DataContext is not that view model.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.Home
{
    /// <summary>
    ///     MonitorHomeProgramView.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorHomeProgramView : LifecycleUserControl
    {
        public MonitorHomeProgramView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the clicked item from the sender's Tag, so a click on an element whose Tag is not
        /// a PlayListData is ignored.
        /// </summary>
        private void OverBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.Tag is PlayListData data)
                {
                    if (DataContext is MonitorHomeProgramViewModel viewModel)
                    {
                        viewModel.OnProgramClick(data);
                    }
                }
            }
        }

        /// <summary>
        /// Searches whenever the input loses focus, so pressing Enter and then leaving the box runs
        /// OnSearchAction twice.
        /// </summary>
        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is MonitorHomeProgramViewModel viewModel) viewModel.OnSearchAction();
        }

        /// <summary>
        /// Reacts on key release, not key press, and ignores every key except Enter.
        /// </summary>
        private void UIElement_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                if (DataContext is MonitorHomeProgramViewModel viewModel)
                    viewModel.OnSearchAction();
        }

        /// <summary>
        /// Loads more only on downward vertical scrolling when the content is taller than the
        /// viewport, with a tolerance of one unit at the bottom. For example, with ExtentHeight
        /// 1000, ViewportHeight 400 and VerticalOffset 599.5, the gap is 0.5 and LoadMoreItems
        /// runs. Horizontal scrolling, upward scrolling and content too short to scroll never
        /// trigger it.
        /// </summary>
        private void ProgramGrid_OnScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            if (sender is WPF.UI.Toolkit.Controls.ItemsControls.VirtualizingWrapPanelGrid wrapPanelGrid)
            {
                var scrollViewer = wrapPanelGrid.ItemsScrollViewer;
                if (scrollViewer != null)
                {
                    if (DataContext is MonitorHomeProgramViewModel viewModel)
                    {
                        // 检测是否接近滚动底部
                        if (scrollViewer.ScrollableHeight > 0)
                        {
                            // 检查是否是垂直方向滚动
                            if (e.VerticalChange > 0)
                            {
                                // 检查是否接近底部
                                if (Math.Abs(scrollViewer.VerticalOffset + scrollViewer.ViewportHeight - scrollViewer.ExtentHeight) <= 1) viewModel.LoadMoreItems();
                            }
                        }
                    }
                }
            }
        }
    }
}
