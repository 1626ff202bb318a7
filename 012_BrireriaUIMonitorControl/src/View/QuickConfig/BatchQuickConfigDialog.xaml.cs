/*
 * Batch quick-config dialog that sizes itself to the main window, passes checkbox toggles of
 * importable items to the view model, hides the failure detail, and accepts a backup file by click
 * or by drag-and-drop. The drag handlers share IsValidFileDrop to judge the dragged data.
 * DragEnter highlights the upload area, and DragLeave and Drop restore it. A valid drop starts an
 * import through the view model without awaiting it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brireria.Base.Log;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;

namespace Brireria.UI.MonitorControl.View.QuickConfig
{
    /// <summary>
    /// 批量快速配置对话框
    /// </summary>
    public partial class BatchQuickConfigDialog : MaskWindow
    {
        /// <summary>
        /// 创建对话框
        /// </summary>
        public BatchQuickConfigDialog()
        {
            InitializeComponent();

            // With no main window the dialog has no owner and keeps its XAML size; otherwise it
            // copies the main window's current rendered size once, and later resizes are not
            // followed.
            if (Application.Current?.MainWindow != null)
            {
                Owner = Application.Current.MainWindow;
                Width = Application.Current.MainWindow.ActualWidth;
                Height = Application.Current.MainWindow.ActualHeight;
            }
        }

        /// <summary>
        /// Resolved from DataContext on every access, so it is null until a
        /// BatchQuickConfigViewModel is assigned; each handler checks it before use.
        /// </summary>
        private BatchQuickConfigViewModel? Vm => DataContext as BatchQuickConfigViewModel;

        private void ConfigItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox)
            {
                return;
            }

            // The item is taken from the checkbox's Tag; a checkbox with no ImportableItem tag, or
            // a dialog with no view model, is ignored.
            if (checkBox.Tag is not ImportableItem item || Vm == null)
            {
                return;
            }

            // The flag is written before ToggleItemCommand runs, so the command receives an item
            // that already carries the checkbox's new state.
            item.IsSelected = true;
            Vm.ToggleItemCommand.Execute(item);
        }

        private void ConfigItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox)
            {
                return;
            }

            if (checkBox.Tag is not ImportableItem item || Vm == null)
            {
                return;
            }

            // Mirror of the checked handler, clearing the flag instead.
            item.IsSelected = false;
            Vm.ToggleItemCommand.Execute(item);
        }

        private void CloseFailureDetail_Click(object sender, RoutedEventArgs e)
        {
            if (Vm != null)
            {
                // Only the view model flag is cleared; this code-behind does not touch the panel
                // itself.
                Vm.IsFailureDetailVisible = false;
            }
        }

        /// <summary>
        /// 点击上传区域时触发文件选择。
        /// </summary>
        private void UploadFile_Click(object sender, MouseButtonEventArgs e)
        {
            // The command is executed with a null parameter; with no view model the click does
            // nothing.
            Vm?.ImportFileCommand.Execute(null);
        }

        /// <summary>
        /// 拖入 .vnnoxbackup 文件时更新区域样式。
        /// </summary>
        private void FileUploadGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (IsValidFileDrop(e))
            {
                e.Effects = DragDropEffects.Copy;
                if (UploadAreaBorder != null)
                {
                    // A new brush is created on each valid enter; RestoreUploadAreaStyle later
                    // puts back the shared DefaultBackground resource.
                    UploadAreaBorder.Background = new SolidColorBrush(
                        Color.FromArgb(0x1E, 0x19, 0x76, 0xD2));
                }
                if (UploadAreaRectangle != null)
                {
                    // The outline goes from 1 to 2 while a valid file hovers, and
                    // RestoreUploadAreaStyle sets it back to 1.
                    UploadAreaRectangle.StrokeThickness = 2;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// 拖动经过时保持高亮。
        /// </summary>
        private void FileUploadGrid_DragOver(object sender, DragEventArgs e)
        {
            // DragOver fires repeatedly while the pointer moves, and each firing sets Effects
            // again from the same check; the highlight is not re-applied here.
            e.Effects = IsValidFileDrop(e) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// 离开拖拽区域时还原样式。
        /// </summary>
        private void FileUploadGrid_DragLeave(object sender, DragEventArgs e)
        {
            RestoreUploadAreaStyle();
        }

        /// <summary>
        /// 释放后执行导入（复用 BatchQuickConfigViewModel.ImportFile）。
        /// </summary>
        private void FileUploadGrid_Drop(object sender, DragEventArgs e)
        {
            // Restoring first clears the highlight even when the drop is rejected.
            RestoreUploadAreaStyle();

            if (!IsValidFileDrop(e))
            {
                e.Handled = true;
                return;
            }

            string[]? files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && files.Length > 0 && Vm != null)
            {
                // The task is discarded so Drop returns at once; ImportDroppedFileAsync catches
                // its own exceptions.
                _ = ImportDroppedFileAsync(files[0]);
            }

            e.Handled = true;
        }

        private async Task ImportDroppedFileAsync(string filePath)
        {
            if (Vm == null)
            {
                return;
            }

            try
            {
                // ConfigureAwait(true) keeps the continuation, including the catch block, on the
                // captured UI context.
                await Vm.ImportFile(filePath).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Failures are only logged, with the message prepended; nothing is shown to the
                // user from here.
                NLogHelper.LogError("批量快速配置拖拽导入失败: " + ex.Message, ex);
            }
        }

        private void RestoreUploadAreaStyle()
        {
            if (UploadAreaBorder != null)
            {
                UploadAreaBorder.Background = ResourceDictionaryManager
                    .GetResourceObj<SolidColorBrush>("DefaultBackground");
            }

            if (UploadAreaRectangle != null)
            {
                UploadAreaRectangle.StrokeThickness = 1;
            }
        }

        /// <summary>
        /// Accepts only FileDrop data holding exactly one path to an existing file whose extension,
        /// lowered, is .vnnoxbackup. For example, one file named Site.VNNOXBACKUP passes, two files
        /// fail, and a folder fails because File.Exists is false for directories.
        /// </summary>
        private static bool IsValidFileDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return false;
            }

            if (e.Data.GetData(DataFormats.FileDrop) is not string[] files || files.Length != 1)
            {
                return false;
            }

            string path = files[0];
            return File.Exists(path)
                && Path.GetExtension(path).ToLower() == ".vnnoxbackup";
        }
    }
}
