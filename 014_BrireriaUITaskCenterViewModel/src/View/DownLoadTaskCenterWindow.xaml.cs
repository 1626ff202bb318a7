/*
 * A user control for the download task list. It binds itself to its own
 * DownLoadTaskCenterViewModel and reports clicks on its close button through an event, so whatever
 * hosts it does the actual closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brireria.UI.TaskCenter.ViewModel;

namespace Brireria.UI.TaskCenter.View
{
    /// <summary>
    /// 下载任务中心：全部、进行中、失败、已完成四个列表，可打开文件、取消、重试、删除任务
    /// </summary>
    public partial class DownLoadTaskCenterWindow : UserControl
    {
        /// <summary>
        /// 点击关闭按钮，由承载它的弹出框关闭
        /// </summary>
        public event EventHandler? CloseRequested;

        public DownLoadTaskCenterWindow()
        {
            InitializeComponent();
            // The DataContext is set after InitializeComponent, and every instance builds a fresh
            // view model.
            DataContext = new DownLoadTaskCenterViewModel();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no host has subscribed, because the control never closes
            // itself.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
