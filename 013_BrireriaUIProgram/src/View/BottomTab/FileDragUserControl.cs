/*
 * Base control that accepts files dragged in from outside the program. DragOver shows a copy
 * effect when the data carries file paths. Drop reads those paths and passes a non-empty array to
 * ImportFiles, but only when DataContext is an AbsTabWidgetListControlViewModel. Both handlers do
 * nothing while AllowDrop is false, and otherwise mark the event handled. The transparent
 * background lets empty areas of the control be hit-tested, so they still receive drag events.
 */
using Brireria.Base.Log;
using Brireria.UI.Program.ViewModel.BottomTab;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Brireria.UI.Program.View.BottomTab
{
    public abstract class FileDragUserControl : UserControl
    {
        protected FileDragUserControl()
        {
            // 启用拖拽事件
            this.DragOver += FileDragUserControl_DragOver;
            this.Drop += FileDragUserControl_Drop;
            // 背景添加透明色，防止无法获取mouse位置情况
            this.Background = Brushes.Transparent;
        }

        private void FileDragUserControl_Drop(object sender, DragEventArgs e)
        {
            // Returning here leaves the event unhandled, so it keeps routing to other elements.
            if (!AllowDrop)
                return;
            NLogHelper.LogInfo("FileDragUserControl_Drop start ");
            // Only the FileDrop format is read; any other drag data is logged and ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // 获取拖旋的文件
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                NLogHelper.LogInfo($"FileDragUserControl_Drop end,files size {files?.Length}");

                // A null or empty path array imports nothing.
                if (files is not null && files.Length > 0)
                {
                    OnImportFiles(files);
                }
            }
            else
            {
                NLogHelper.LogInfo("FileDragUserControl_Drop end,not contains files ");
            }

            // 事件已处理
            e.Handled = true;
        }

        protected void OnImportFiles(string[] files)
        {
            NLogHelper.LogInfo("FileDragUserControl_Drop OnImportFiles start ");
            // With any other DataContext the dropped files are silently ignored.
            if (DataContext is AbsTabWidgetListControlViewModel viewModel)
            {
                NLogHelper.LogInfo("FileDragUserControl_Drop AbsTabWidgetListControlViewModel OnImportFiles");
                viewModel.ImportFiles(files);
            }
        }

        private void FileDragUserControl_DragOver(object sender, DragEventArgs e)
        {
            if (!AllowDrop)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                UpdateAdornerLayer(e);
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // 事件已处理
            e.Handled = true;
        }

        private void UpdateAdornerLayer(DragEventArgs e)
        {
            // 获取拖拽位置
            System.Windows.Point dropPosition = e.GetPosition(this);
        }
    }
}
