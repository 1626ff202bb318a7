/*
 * Handles clicks on an error info item that shows device and program alarms, either toggling an
 * alarm popup or jumping to the device operation log. Every click handler funnels into
 * NavigateToDeviceOperationLog, which first checks CanNavigateToDeviceOperationLog, records
 * tracking only for a single-device view model, and then builds a payload and picks a router by
 * DataContext type. Single-device and group view models get different routers and default tabs,
 * and any other DataContext never navigates.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Helper;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// ErrorInfoSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInfoSettingItemView : UserControl
    {
        public ErrorInfoSettingItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the device image is shown, the click opens the log directly on tab 0. Otherwise it
        /// toggles the device popup, so a second click closes it again.
        /// </summary>
        private void leftGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (deviceImg.Visibility == Visibility.Visible)
            {
                NavigateToDeviceOperationLog(0, TerminalControlOperationType.ViewDeviceAlarm);
                return;
            }

            if (programArrowdownIcon != null)
            {
                devicePopup.PlacementTarget = programArrowdownIcon;
                devicePopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                devicePopup.CustomPopupPlacementCallback = PopupPlacementHelper.CreateRightAlignAboveCallback(42, 8);
                devicePopup.IsOpen = !devicePopup.IsOpen;
            }
        }

        private void rightGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Follows the left grid's pattern for program alarms: a visible program image
            // navigates to tab 0, and otherwise the program popup toggles.
            if (programImg.Visibility == Visibility.Visible)
            {
                NavigateToDeviceOperationLog(0, TerminalControlOperationType.ViewProgramAlarm);
                return;
            }

            if (programArrowdownIcon != null)
            {
                programPopup.PlacementTarget = programArrowdownIcon;
                programPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                programPopup.CustomPopupPlacementCallback = PopupPlacementHelper.CreateRightAlignAboveCallback(42, 8);
                programPopup.IsOpen = !programPopup.IsOpen;
            }
        }

        /// <summary>
        /// Passing a null index lets NavigateToDeviceOperationLog choose the default tab, which is
        /// 0 for a single device and 1 for a group.
        /// </summary>
        private void DeviceMoreButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateToDeviceOperationLog(null, TerminalControlOperationType.ViewDeviceAlarm);
        }

        private void ProgramMoreButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateToDeviceOperationLog(null, TerminalControlOperationType.ViewProgramAlarm);
        }

        /// <summary>
        /// Returns true once a router is called. It returns false when navigation is refused or
        /// when the DataContext is neither view model type. For example, a group view model with a
        /// null index gives the payload isGroup true and index 1, while a single device clicked
        /// from a grid gives index 0.
        /// </summary>
        private bool NavigateToDeviceOperationLog(int? tabIndex,
            TerminalControlOperationType? entryOperationType = null)
        {
            if (!CanNavigateToDeviceOperationLog())
            {
                return false;
            }

            // Tracking runs after the permission check, so refused clicks are never recorded.
            if (entryOperationType.HasValue)
            {
                TrackSingleDeviceEntryClick(entryOperationType.Value);
            }

            var payload = new Dictionary<string, object>();
            if (tabIndex.HasValue)
            {
                payload["index"] = tabIndex.Value;
            }

            if (DataContext is ErrorInfoSettingItemViewModel)
            {
                if (!tabIndex.HasValue)
                {
                    payload["index"] = 0;
                }

                RouterManager.Instance.MonitorRouter?.NavigateTo(MonitorRouterName.DeviceOperationLogPage, payload);
                return true;
            }

            if (DataContext is ErrorInfoSettingItemGroupViewModel)
            {
                payload["isGroup"] = true;
                if (!tabIndex.HasValue)
                {
                    payload["index"] = 1;
                }

                // The router access is null-conditional: if the router is null, nothing navigates,
                // but the method still returns true.
                RouterManager.Instance.ScreenSelectedGroupRouter?.NavigateTo(
                    ScreenSelectedGroupRouterName.DeviceOperationLogGroupPage, payload);
                return true;
            }

            return false;
        }

        private void TrackSingleDeviceEntryClick(TerminalControlOperationType operationType)
        {
            if (DataContext is not ErrorInfoSettingItemViewModel viewModel)
            {
                return;
            }

            MonitorControlTrackingUtil.TrackDeviceEntryClick(operationType, viewModel.DeviceMode);
        }

        /// <summary>
        /// A single device is allowed only when its config enables history records, and a missing
        /// DeviceMode or SFConfig yields false. A group relies on its own flag, and any other
        /// DataContext is refused.
        /// </summary>
        private bool CanNavigateToDeviceOperationLog()
        {
            if (DataContext is ErrorInfoSettingItemViewModel viewModel)
            {
                return viewModel.DeviceMode?.SFConfig?.ConfigInfo.Monitoring.HistoryRecord == true;
            }

            return DataContext is ErrorInfoSettingItemGroupViewModel groupViewModel
                   && groupViewModel.CanNavigateToDeviceOperationLog;
        }

    }
}
