/*
 * A mask window for a brightness mapping table that is owned by the main window and sized to it.
 * Its view-model closes it through Confirm, which runs ConfirmAction only when told that data
 * exists. The close button and a mouse press on the grid close it without running ConfirmAction.
 */
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// BrightnessMappingTableView.xaml 的交互逻辑
    /// </summary>
    public partial class BrightnessMappingTableView : MaskWindow
    {
        public Action ConfirmAction { get; set; }

        public BrightnessMappingTableVM BrightnessMappingTableVM { get; set; }

        public BrightnessMappingTableView()
        {
            InitializeComponent();
            BrightnessMappingTableVM = new BrightnessMappingTableVM();
            this.DataContext = BrightnessMappingTableVM;
            // The view-model ends the dialog by calling CloseAction with a flag, and that call
            // lands in Confirm.
            BrightnessMappingTableVM.CloseAction = Confirm;

            this.Owner = Application.Current.MainWindow;
            // Application.Current.MainWindow must exist here; its size is copied once and does not
            // follow later resizing of the main window.
            this.Width = Application.Current.MainWindow.ActualWidth;
            this.Height = Application.Current.MainWindow.ActualHeight;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 这个确定关闭的逻辑
        /// </summary>
        /// <param name="isAnyData"></param>
        public void Confirm(bool isAnyData)
        {
            if (isAnyData)
                ConfirmAction?.Invoke();

            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
