/*
 * A mask window for choosing a program, owned by the main window and sized to match it when it is
 * built. Search text changes go through a debouncer that runs the view model's SearchTextChanged
 * on a thread-pool task and then calls the debouncer's callback. The close button and a mouse
 * press on the grid both close the window.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.ViewModel.Component;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Program.View.Component
{
    /// <summary>
    /// SelectProgramWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProgramWindow : MaskWindow
    {
        private readonly ActionDebouncer<object> _searchTextChangedDebouncer = new ActionDebouncer<object>(TimeSpan.Zero);

        public SelectProgramWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            // The size is copied once from the main window, so it does not follow later resizes of
            // that window.
            Height = Application.Current.MainWindow.ActualHeight ;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void WatermarkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = DataContext as SelectProgramViewModel;
            // 要防抖动,怕快速连续输入
            if (vm is not null)
            {
                _searchTextChangedDebouncer.Debounce((_, resquestBack) =>
                {
                    // SearchTextChanged runs off the UI thread. The debouncer callback is invoked
                    // only after it returns, and is skipped when it is null.
                    Task.Run(() =>
                    {
                        vm.SearchTextChanged();
                        resquestBack?.Invoke();
                    });
                });
            }
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
