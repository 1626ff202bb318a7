/*
 * Drives a modal IP search dialog sized to cover the main window. The user enters either one
 * address or a start and end address, and the search button is enabled only while the input forms
 * a valid target. In range mode, the end field is kept on the start address's first three
 * segments, and HaveSameFirstThreeOctets decides whether the range is usable. A device list has a
 * checkbox per row and a tri-state select-all box whose state is tracked in _allCheck; the confirm
 * button follows whether any row is selected. Every close path runs the view model's CloseAction
 * before closing, with debug logs of the visible windows.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Brireria.Bll.Model.Device;
using Brireria.UI.Device.Models;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Common;
using Brireria.UI.Common.ViewModel;
using Brireria.Base.Log;
using System.Linq;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// SearchDeviceByIp.xaml 的交互逻辑
    /// </summary>

    public partial class SearchDeviceByIp : MaskWindow
    {
        SearchDeviceByIpViewModel? _viewModel;
        /// <summary>
        /// True only when the last recount found every device selected; SelectAllCheckBox_Click
        /// reads it to choose between selecting and clearing all rows.
        /// </summary>
        private bool _allCheck = false;
        public SearchDeviceByIp()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
            // DataContext comes from the XAML; the cast throws if it is anything other than a
            // SearchDeviceByIpViewModel.
            _viewModel = (SearchDeviceByIpViewModel)DataContext;
            // Confirm starts disabled, and CheckBox_Click enables it once at least one device is
            // selected.
            btnConform.IsEnabled = false;
                  }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Common_CloseAction();
        }

        /// <summary>
        /// 单个IP地址选择
        /// </summary>
        private void IP_Checked(object sender, RoutedEventArgs e)
        {
            if (IP.IsChecked != null)
            {
                if (IP.IsChecked.Value)
                {
                    specifyIP?.Focus();
                }
            }
        }
        private void IPScope_Checked(object sender, RoutedEventArgs e)
        {
            // 当用户切换到范围模式时，自动填充结束IP
            if(specifyIP != null && endIP != null && 
               specifyIP.IP != null && !string.IsNullOrEmpty(specifyIP.IP))
            {
                // 以specifyIP的前缀为基础自动拼接结束IP
                endIP.IP = specifyIP.IP.Substring(0, specifyIP.IP.LastIndexOf(".") + 1);
            }


            if (IPScope.IsChecked.GetValueOrDefault())
            {
                specifyIP?.Focus();
            }
        }

        private void Common_Cancel_click(object sender, RoutedEventArgs e)
        {
            Common_CloseAction();
        }

        /// <summary>
        /// This runs the view model's close callback before closing the window.
        /// </summary>
        private void Common_CloseAction()
        {
            // The snapshot lists visible window types, so the log shows which windows were still
            // open when this one began closing.
            var snapshotBeforeClose = GetVisibleWindowSnapshot();
            Base.Log.NLogHelper.LogDebug(
                LogModuleType.UI,
                $"[UI DIALOG] CloseAction start: {nameof(SearchDeviceByIp)} visible=[{snapshotBeforeClose}]");

            // The callback runs before Close. When DataContext is not the view model, or it has no
            // callback, the window only closes.
            if (DataContext is SearchDeviceByIpViewModel viewModel && viewModel.CloseAction != null)
            {
                Base.Log.NLogHelper.LogDebug(
                    LogModuleType.UI,
                    $"[UI DIALOG] CloseCallback start: {nameof(SearchDeviceByIp)} action=StartSearch");
                viewModel.CloseAction();
                Base.Log.NLogHelper.LogDebug(
                    LogModuleType.UI,
                    $"[UI DIALOG] CloseCallback end: {nameof(SearchDeviceByIp)} action=StartSearch");
            }

            Base.Log.NLogHelper.LogDebug(
                LogModuleType.UI,
                $"[UI DIALOG] WindowClose start: {nameof(SearchDeviceByIp)}");
            Close();
            Base.Log.NLogHelper.LogDebug(
                LogModuleType.UI,
                $"[UI DIALOG] CloseAction end: {nameof(SearchDeviceByIp)}");
        }

        /// <summary>
        /// Runs when the start field reports validation; the search button reflects only the mode
        /// whose radio button is checked.
        /// </summary>
        private void specifyIP_IPValidated(object sender, string e)
        {
            // 单IP模式下验证
            if (IP.IsChecked.GetValueOrDefault())
            {
                if (IsValidIPAddress(specifyIP.IP))
                {
                    searchConfirm.IsEnabled = true;
                }
                else
                {
                    searchConfirm.IsEnabled = false;
                }
            }

            //区域IP模式下验证
            if (IPScope.IsChecked.GetValueOrDefault())
            {
                if (specifyIP != null && endIP != null && !string.IsNullOrEmpty(specifyIP.IP))
                {
                    if(!string.IsNullOrEmpty(endIP.IP))
                    {
                        endIP.IP = specifyIP.IP.Substring(0, specifyIP.IP.LastIndexOf(".") + 1)
                               + endIP.IP?.Substring(endIP.IP.LastIndexOf(".") + 1);
                    }
                    else
                    {
                        endIP.IP = specifyIP.IP.Substring(0, specifyIP.IP.LastIndexOf(".") + 1);
                    }
                    (_viewModel.IsValidScopeIP, _viewModel.IsValidScopeRangeIP) = HaveSameFirstThreeOctets(specifyIP.IP,endIP.IP);
                    // IsValidScopeIP records that both addresses parsed. Only IsValidScopeRangeIP,
                    // which also requires the start to be below the end, enables the search.
                    if (_viewModel.IsValidScopeRangeIP)
                    {
                        searchConfirm.IsEnabled = true;
                    }
                    else
                    {
                        searchConfirm.IsEnabled = false;
                    }
                }
                else
                {
                    searchConfirm.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Runs the same reconciliation as the start handler, but when the end field validates in
        /// range mode, so the end keeps the start's prefix whichever field changed last.
        /// </summary>
        private void endIP_IPValidated(object sender, string e)
        {
            if (IPScope.IsChecked.GetValueOrDefault())
            {
                if (specifyIP != null && endIP != null && !string.IsNullOrEmpty(endIP.IP))
                {
                    if (!string.IsNullOrEmpty(endIP.IP))
                    {
                        endIP.IP = specifyIP.IP.Substring(0, specifyIP.IP.LastIndexOf(".") + 1)
                               + endIP.IP?.Substring(endIP.IP.LastIndexOf(".") + 1);
                    }
                    else
                    {
                        endIP.IP = specifyIP.IP.Substring(0, specifyIP.IP.LastIndexOf(".") + 1);
                    }
                    (_viewModel.IsValidScopeIP, _viewModel.IsValidScopeRangeIP) = HaveSameFirstThreeOctets(specifyIP.IP, endIP.IP);
                    if (_viewModel.IsValidScopeRangeIP)
                    {
                        searchConfirm.IsEnabled = true;
                    }
                    else
                    {
                        searchConfirm.IsEnabled = false;
                    }
                }
                else
                {
                    searchConfirm.IsEnabled=false;
                }
            }
        }
        #region IP地址验证方法1
        public static bool IsValidIPAddress(string ipAddress)
        {
            // 尝试解析IP地址
            return IPAddress.TryParse(ipAddress, out _);
        }
        public static (bool,bool) HaveSameFirstThreeOctets(string ip1, string ip2)
        {
            // 验证两个IP地址的格式并解析
            if (!IsValidIPAddress(ip1) || !IsValidIPAddress(ip2)) return (false, false);

            // Parse cannot throw here, because both strings already passed TryParse above.
            var address1 = IPAddress.Parse(ip1);
            var address2 = IPAddress.Parse(ip2);

            var bytes1 = address1.GetAddressBytes();
            var bytes2 = address2.GetAddressBytes();

            // 前三个字节相同且起始IP最后一个字节小于结束IP
            bool isValidScopeRangeIP = bytes1[0] == bytes2[0] && bytes1[1] == bytes2[1] && bytes1[2] == bytes2[2] && bytes1[3] < bytes2[3];
            return (true,isValidScopeRangeIP);
        }

        #endregion

        /// <summary>
        /// Recounts the selection after any row checkbox changes, then syncs the confirm button and
        /// the select-all box.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
             bool isCheckSelected=false;
             bool isCheckSelectedAll=true;
            foreach (AppointIpDeviceModel model in _viewModel?.Devicelist)
            {
                if (model.IsSelected)
                {
                    isCheckSelected = true;
                }
                else
                {
                    isCheckSelectedAll = false;
                }
            }
           
            //当勾选数据时，确认按钮可以点击
            btnConform.IsEnabled = isCheckSelected;
            // There are three outcomes. All rows selected checks select-all, no rows selected
            // clears it, and a mix sets it to null, the indeterminate state; with three devices
            // and one selected, select-all becomes null. An empty list counts as all selected, so
            // select-all is checked while confirm stays disabled.
            if (isCheckSelectedAll)
            {
                //数据全选时，全选按钮为true；
                selectAll.IsChecked = true; 
                _allCheck = true;
            }
            else
            {
                if (!isCheckSelected)
                {
                    selectAll.IsChecked = false;
                    _allCheck = false;
                }
                else
                {
                    selectAll.IsChecked = null;
                    _allCheck = false;
                }
            }
        }
        /// <summary>
        /// 全选框：全部已选时取消全选，否则全选；确认按钮随之可用或不可用
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }
            // The toggle reads _allCheck rather than the box's own IsChecked, so clicking an
            // indeterminate box selects every device.
            bool select = !_allCheck;
            foreach (AppointIpDeviceModel model in _viewModel.Devicelist)
            {
                model.IsSelected = select;
            }
            // The recount afterwards sets select-all, _allCheck and the confirm button from the
            // new selection.
            CheckBox_Click(sender, e);
        }
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel!.IsIPType= true;

        }

        /// <summary>
        /// Clicking the mask closes the window like the close button, so the list's search starts again.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Common_CloseAction();
        }

        /// <summary>
        /// Returns the type names of the visible windows joined by commas, such as
        /// MainWindow,SearchDeviceByIp, or an empty string when no Application exists.
        /// </summary>
        private static string GetVisibleWindowSnapshot()
        {
            if (Application.Current == null)
            {
                return string.Empty;
            }

            return string.Join(",", Application.Current.Windows
                .OfType<Window>()
                .Where(w => w.IsVisible)
                .Select(w => w.GetType().Name));
        }
   
    }
}
