/*
 * A masked dialog that creates its own ScreenStateTimeSetVM, matches the main window's size and
 * gives the view model a close callback. Closing through that callback with true first invokes
 * ConfirmAction so the opener can react. The close button and a mouse-down on the mask grid close
 * without it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    public partial class ScreenStateTimeSetView : Common.ViewModel.MaskWindow
    {

        /// <summary>
        /// Set by the opener; when null, a confirmed close just closes.
        /// </summary>
        public System.Action ConfirmAction { get; set; }

        public ScreenStateTimeSetView()
        {

            InitializeComponent();
            ScreenStateTimeSetVM vm = new ScreenStateTimeSetVM();
            vm.CloseAction = Close;
            this.DataContext = vm;
            // Unlike the batch dialog, there is no null check here, so a main window must exist
            // when this is constructed.
            this.Owner = Application.Current.MainWindow;
            this.Width = Application.Current.MainWindow.ActualWidth;
            this.Height = Application.Current.MainWindow.ActualHeight;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        public void Close(bool isAnyData)
        {
            if (isAnyData)
            {
                this.ConfirmAction?.Invoke();
            }
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed check guards DragMove, which requires the left button to be down.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void Grid_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
