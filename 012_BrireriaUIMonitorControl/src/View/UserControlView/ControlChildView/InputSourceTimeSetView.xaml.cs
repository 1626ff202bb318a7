using System;
using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 定时切换输入源弹窗
    /// </summary>
    public partial class InputSourceTimeSetView : MaskWindow
    {
        /// <summary>
        /// Runs only when the view model closes with data, just before the window closes.
        /// </summary>
        public Action ConfirmAction { get; set; }

        public InputSourceTimeSetView()
        {
            InitializeComponent();
            var vm = new InputSourceTimeSetVM();
            vm.OnCloseWindowAction = Confirm;
            DataContext = vm;
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
        }

        public void Confirm(bool isAnyData)
        {
            if (isAnyData)
            {
                ConfirmAction?.Invoke();
            }
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A click on the mask closes the dialog without saving.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
