/*
 * A user control for the publish task list. It binds itself to its own TaskCenterViewModel and
 * raises CloseRequested from its close button, so the hosting popup does the closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brireria.UI.TaskCenter.ViewModel;

namespace Brireria.UI.TaskCenter.View
{
    /// <summary>
    /// 发布任务中心：全部、进行中、失败、已完成四个列表，可取消、重试、删除任务
    /// </summary>
    public partial class TaskCenterWindow : UserControl
    {
        /// <summary>
        /// 点击关闭按钮，由承载它的弹出框关闭
        /// </summary>
        public event EventHandler? CloseRequested;

        public TaskCenterWindow()
        {
            InitializeComponent();
            // The DataContext is assigned after InitializeComponent, with a new view model for
            // each instance.
            DataContext = new TaskCenterViewModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
