/*
 * Shows a mask window the size of the main window for choosing among a collection of environment
 * data items. The constructor hands the items, media type and two flags to a new
 * EnviromentDataViewModel and binds it as the DataContext. Select-all sets AllSelected on that
 * view model. Confirm runs ConfirmCommand and then closes. The close button and background clicks
 * close without confirming.
 */
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Program.View
{
    public partial class EnvironMentEdit : MaskWindow
    {

        public event EventHandler CloseRequested;
        public EnviromentDataViewModel ViewModel { get; set; }
        /// <summary>
        /// isWeather and isJtProgram default to false and go to the view model unchanged.
        /// </summary>
        public EnvironMentEdit(ObservableCollection<EnvironmentDataItem> items, MediaTypeEnum mediaType, bool isWeather = false, bool isJtProgram = false)
        {
            InitializeComponent();
            // 关联数据源
            ViewModel = new EnviromentDataViewModel(items, mediaType, isWeather, isJtProgram);

            // 设置窗口的父窗口为当前窗口
            Owner = System.Windows.Application.Current.MainWindow;
            

            //mask窗口比例始终等于主窗口
            Height = Application.Current.MainWindow.ActualHeight;
            Width = Application.Current.MainWindow.ActualWidth;

            // Assigned last, after ViewModel has been built, so the bindings see a complete view
            // model.
            DataContext = ViewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this button raises CloseRequested; confirming or clicking the grid closes
            // without it.
            CloseRequested?.Invoke(this, EventArgs.Empty);
            this.Close();
        }

        /// <summary>
        /// 确定：勾选结果经 ConfirmCommand 交回（SetListAction(1, 项目)）后关闭
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ConfirmCommand.Execute(null);
            this.Close();
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AllSelected = true;
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the grid closes without running ConfirmCommand, so the choices are not
            // handed back.
            this.Close();
        }
    }
}
