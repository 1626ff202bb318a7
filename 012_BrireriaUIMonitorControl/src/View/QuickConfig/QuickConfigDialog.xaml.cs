/*
 * The body of a quick-configuration dialog that passes button clicks, file drag-and-drop and
 * checkbox changes to its view model. It never closes itself: it walks up the visual tree to the
 * nearest MonitorHomeView and calls HideQuickConfigDialog on that view's view model. Only a single
 * existing file with the .vnnoxbackup extension counts as a valid drop, and that check decides
 * both the drag cursor and whether an import starts. Closing while a task is active first asks for
 * confirmation, then cancels the task and hides the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.UI.Common.Component.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.MonitorControl.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;

namespace Brireria.UI.MonitorControl.View.QuickConfig
{
    /// <summary>
    /// 快速配置对话框
    /// </summary>
    public partial class QuickConfigDialog : UserControl
    {
        public QuickConfigDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 完成按钮点击
        /// </summary>
        private void CompleteButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as QuickConfigViewModel;
            if (viewModel != null)
            {
                // The import command runs only if it reports it can, but the dialog is hidden in
                // either case.
                if (viewModel.CompleteImportCommand?.CanExecute(null) == true)
                {
                    viewModel.CompleteImportCommand.Execute(null);
                }
            }

            HideParentDialog();
        }

        /// <summary>
        /// 隐藏父对话框
        /// </summary>
        private void HideParentDialog()
        {
            // If the control is not inside a MonitorHomeView, or that view's DataContext is of
            // another type, nothing is hidden.
            var homeView = FindParentView<MonitorHomeView>(this);
            var homeViewModel = homeView?.DataContext as MonitorHomeViewModel;
            homeViewModel?.HideQuickConfigDialog();
        }

        /// <summary>
        /// 关闭按钮点击
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext;

            // 如果有活动任务，提示用户
            if (viewModel is QuickConfigViewModel config && config.HasActiveTask)
            {
                // The confirm callback cancels the task and then hides the dialog; the other
                // callback only logs, so the dialog stays open.
                WindowManagement.ShowDialogWindow(
                    DialogType.Message,
                    Visibility.Collapsed,
                    ResourceDictionaryManager.GetResource("QuickConfig_CancelInfo"),
                    ResourceDictionaryManager.GetResource("Control_ProgramDeleteTips"),
                    () =>
                    {
                        config.CancelActiveTask();
                        HideParentDialog();
                    },
                    () => { NLogHelper.LogInfo("用户取消关闭"); }
                );
            }
            else
            {
                HideParentDialog();
            }
        }

        /// <summary>
        /// 取消按钮点击
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the close button, cancel hides the dialog without checking for an active
            // task.
            HideParentDialog();
        }

        /// <summary>
        /// 上传按钮点击
        /// </summary>
        private void UploadFile_Click(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as QuickConfigViewModel;
            if (viewModel != null)
            {
                // Starts the import through the command; a null command is skipped.
                viewModel.ImportConfigCommand?.Execute(null);
            }
        }

        /// <summary>
        /// 查找父视图
        /// </summary>
        private T? FindParentView<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts from the parent, so the control itself is never returned; null comes back
            // when the root is reached with no match.
            DependencyObject? parent = VisualTreeHelper.GetParent(child);

            while (parent != null)
            {
                if (parent is T result)
                    return result;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        #region 拖拽事件处理

        /// <summary>
        /// 拖拽进入事件
        /// </summary>
        private void FileUploadGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (IsValidFileDrop(e))
            {
                // The highlight is shown only for valid drops; DragLeave and Drop restore the
                // default brush and the 1 px stroke.
                e.Effects = DragDropEffects.Copy;

                //设置视觉反馈
                if (UploadAreaBorder != null)
                {
                    UploadAreaBorder.Background = new SolidColorBrush(Color.FromArgb(30, 25, 118, 210)); // 浅蓝色背景
                }

                if (UploadAreaRectangle != null)
                {
                    UploadAreaRectangle.StrokeThickness = 2;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            // Marked handled so the effect chosen here is the one used for the cursor.
            e.Handled = true;
        }

        /// <summary>
        /// 拖拽悬停事件
        /// </summary>
        private void FileUploadGrid_DragOver(object sender, DragEventArgs e)
        {
            // Checks again on every move so the cursor keeps matching the Copy or None choice made
            // in DragEnter.
            if (IsValidFileDrop(e))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// 拖拽离开事件
        /// </summary>
        private void FileUploadGrid_DragLeave(object sender, DragEventArgs e)
        {
            //恢复原始样式
            if (UploadAreaBorder != null)
            {
                // Restores the themed background from the resource dictionary instead of a fixed
                // colour.
                UploadAreaBorder.Background = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(
                    "DefaultBackground");
            }

            if (UploadAreaRectangle != null)
            {
                UploadAreaRectangle.StrokeThickness = 1;
            }
        }

        /// <summary>
        /// 拖拽放置事件
        /// </summary>
        private async void FileUploadGrid_Drop(object sender, DragEventArgs e)
        {
            // 恢复原始样式
            if (UploadAreaBorder != null)
            {
                // The style is reset before validation so the highlight clears even when a drop is
                // rejected.
                UploadAreaBorder.Background = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>(
                    "DefaultBackground");
            }

            if (UploadAreaRectangle != null)
            {
                UploadAreaRectangle.StrokeThickness = 1;
            }

            // Rejected drops stop here, e.g. two files, or a single .zip file.
            if (!IsValidFileDrop(e))
            {
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Repeats the checks from IsValidFileDrop; validation already required exactly one
                // file, so files[0] is that file.
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    var filePath = files[0];
                    // The extension is lower-cased before comparing, so Config.VNNOXBACKUP is
                    // accepted.
                    if (System.IO.File.Exists(filePath) &&
                        System.IO.Path.GetExtension(filePath).ToLower() ==
                        ".vnnoxbackup")
                    {
                        var viewModel = this.DataContext as QuickConfigViewModel;
                        if (viewModel != null)
                        {
                            // The handler is async void, so awaiting hands control back to WPF at
                            // once, and e.Handled is set only after the import finishes.
                            await viewModel.ImportFile(filePath);
                        }
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// 验证文件拖拽是否有效
        /// </summary>
        private bool IsValidFileDrop(DragEventArgs e)
        {
            // Drags that carry no file list, such as plain text, are rejected.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return false;
            }

            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0)
            {
                return false;
            }

            // Drops of several files are rejected outright, even if one of them is a valid backup.
            if (files.Length == 1)
            {
                var filePath = files[0];
                // File.Exists is false for directories, so a folder whose name ends with that
                // suffix is rejected.
                if (System.IO.File.Exists(filePath) &&
                    System.IO.Path.GetExtension(filePath).ToLower() == ".vnnoxbackup")
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region 配置项选择事件

        /// <summary>
        /// 配置项复选框选中事件
        /// </summary>
        private void ConfigItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // The checkbox's Tag holds the ImportableItem; without one, the change is ignored.
                var item = checkBox.Tag as ImportableItem;
                if (item != null)
                {
                    var viewModel = this.DataContext as QuickConfigViewModel;
                    if (viewModel != null)
                    {
                        // Checked and Unchecked both run the same toggle command, which gets only
                        // the item and not whether the box is now checked.
                        viewModel.ToggleConfigItemCommand?.Execute(item);
                    }
                }
            }
        }

        /// <summary>
        /// 配置项复选框取消选中事件
        /// </summary>
        private void ConfigItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var item = checkBox.Tag as ImportableItem;
                if (item != null)
                {
                    var viewModel = this.DataContext as QuickConfigViewModel;
                    if (viewModel != null)
                    {
                        // Same toggle as the Checked handler; setting the box from code also
                        // raises these events and runs the command.
                        viewModel.ToggleConfigItemCommand?.Execute(item);
                    }
                }
            }
        }

        #endregion
    }
}
