/*
 * A masked dialog that builds its TimeBrightnessSetVM, keeps it in a private property, sizes
 * itself to the main window and hands the view model Confirm as its closing callback.
 * Confirm(true) runs the caller's ConfirmAction before closing. Confirm(false), the close button
 * and a click on the mask all close without it.
 */
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// TimeBrightnessSetView.xaml 的交互逻辑
    /// </summary>
    public partial class TimeBrightnessSetView : Common.ViewModel.MaskWindow
    {
        /// <summary>
        /// A public field rather than an event, so assigning it replaces any earlier handler; when
        /// null, confirming only closes.
        /// </summary>
        public Action ConfirmAction;

        //本界面VM
        private TimeBrightnessSetVM TimeBrightnessSetVM { get; set; }

        public TimeBrightnessSetView()
        {
            InitializeComponent();

            TimeBrightnessSetVM = new TimeBrightnessSetVM();
            TimeBrightnessSetVM.ClosedAction = Confirm;
            this.DataContext = TimeBrightnessSetVM;
            // Application.Current.MainWindow must be non-null here, and its size is copied once
            // rather than tracked.
            this.Owner = Application.Current.MainWindow;
            this.Width = Application.Current.MainWindow.ActualWidth;
            this.Height = Application.Current.MainWindow.ActualHeight;
        }

        #region  UI事件
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        public void Confirm(bool isAnyData)
        {
            if (isAnyData)
            {
                this.ConfirmAction?.Invoke();
            }
            this.Close();
        }
        #endregion


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 蒙版点击事件
        /// </summary>
        private void Grid_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
