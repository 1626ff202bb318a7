/*
 * Runs two group power actions on the devices handed to this view model: an immediate restart and
 * a scheduled restart. OnUpdateDeviceModelList stores the device list in _deviceModels and adjusts
 * the parent's buttons. RestartCommand asks for confirmation in a yes/no dialog and then calls
 * SendRestartAsync. RestartTimeCommand opens a time-setting window, whose confirm action passes
 * the chosen RebootData to SendRestartTimeAsync. Both send paths give BatchOperation a static
 * per-device delegate that returns the device paired with its ControlRun result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Control.Reboot;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.Common.Enum;
using brireria.Core.Device.Control;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class GroupPowerControlViewModel : GroupViewModelBase
    {
        /// <summary>
        /// 获取标题
        /// </summary>
        /// <returns></returns>
        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_Restart");
        }
        
        /// <summary>
        /// 回读数据 - 不需要
        /// </summary>
        /// <returns></returns>
        public override Task<bool> OnReadBack()
        {
            // Nothing is read from the devices; the method returns an already completed task
            // holding true.
            return Task.FromResult(true);
        }

        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            // Hides the parent's apply and read-back buttons, because the restart actions here run
            // from their own commands.
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo
            {
                IsShowApplyBtn = false,
                IsShowReadBackBtn = false
            });
            this._deviceModels = deviceModelList;
        }

        #region COMMANDS
        public ICommand RestartCommand
        {
            get
            {
                // Each read of the property builds a new command, and its can-execute check always
                // returns true.
                return new DelegateCommand<object>((res) =>
                {
                    DialogWindow dialog = new DialogWindow(true);
                    DialogBoxViewModel dialogBoxVm = dialog.DataContext as DialogBoxViewModel;
                    // If the dialog's DataContext is not a DialogBoxViewModel, no dialog appears
                    // and no restart is sent.
                    if (dialogBoxVm != null)
                    {
                        dialogBoxVm.SetDialogType(DialogType.YESNO, "");
                        dialogBoxVm.Content = ResourceDictionaryManager.GetResource("Control_ReStatrWarning");
                        dialogBoxVm.ContentTip = ResourceDictionaryManager.GetResource("Control_ReStatrWarningTip");
                        dialogBoxVm.TipsVisibility = System.Windows.Visibility.Visible;
                        // The restart runs only from the confirm callback, so cancelling the
                        // dialog sends nothing.
                        dialogBoxVm.ConfirmCallback = async () =>
                        {
                            await SendRestartAsync();
                        };
                        dialog.ShowDialog();
                    }
                }, (arg) => true);
            }
        }

        private async Task<bool> SendRestartAsync()
        {
            string ctrlDetail = ResourceDictionaryManager.GetResource("Control_SetRestartDetail");
            string ctrlType = ResourceDictionaryManager.GetResource("Control_Restart");
            RebootData rebootData = new RebootData();
            // The empty RebootData only fills the generic parameter, since Restart ignores it.
            // This path passes TerminalControlOperationType.Reboot, while the scheduled path
            // passes null.
            bool res = await BatchOperation<RebootData>(Restart, rebootData, ctrlType, ctrlDetail, null, TerminalControlOperationType.Reboot, null);
            return res;
        }
        private static async Task<(DeviceModel, int)> Restart(DeviceModel deviceModel, RebootData rebootData)
        {
            // Pairs the device with the integer result of ControlRun so that each batch result can
            // be matched to its device. StartCode is fixed at 0.
            return (deviceModel, await deviceModel.ControlRun<RestartControlManager, RestartCtrlParam>(new RestartCtrlParam() { StartCode = 0 }));
        }
        public ICommand RestartTimeCommand
        {
            get
            {
                return new DelegateCommand<object>((res) =>
                {
                    RestartTimeSetView view = new RestartTimeSetView();
                    GroupRestartTimeSetViewModel vm = new GroupRestartTimeSetViewModel();
                    view.DataContext = vm;
                    // The window closes only after SendRestartTimeAsync finishes. If that call
                    // throws, Close is never reached.
                    vm.ConfirmAction = async (rebootData) =>
                    {
                        await SendRestartTimeAsync(rebootData);
                        view.Close();
                    };
                    view.ShowDialog();
                }, (arg) => true);
            }
        }
        private async Task<bool> SendRestartTimeAsync(RebootData rebootData)
        {
            string ctrlDetail = ResourceDictionaryManager.GetResource("Control_SetRestartDetail");
            string ctrlType = ResourceDictionaryManager.GetResource("Control_Restart");
            Func<DeviceModel, RebootData, Task<(DeviceModel, int)>> taskFunc = RestartTime;
            bool res = await BatchOperation<RebootData>(taskFunc, rebootData, ctrlType, ctrlDetail, null, null, null);
            return res;
        }
        private static async Task<(DeviceModel, int)> RestartTime(DeviceModel deviceModel, RebootData rebootData)
        {
            // Forwards the user's RebootData unchanged to the scheduled-restart control manager.
            return (deviceModel, await deviceModel.ControlRun<ScheduleRestartControlManager, RebootData>(rebootData));
        }
        #endregion
    }
}
