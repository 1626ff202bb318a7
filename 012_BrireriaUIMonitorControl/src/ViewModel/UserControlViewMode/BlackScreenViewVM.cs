/*
 * Shows and switches a device's screen mode (manual or automatic) and screen status (normal or
 * black) through ScreenStatusService. Loading runs as a chain: GetBlackScreenState disables the
 * controls and reads the mode, which sets ManualState and AutoState. It then reads the status,
 * which sets NormalChecked and BlackChecked. A failure at either step marks the error panel failed
 * and leaves ControlEnable false. Commands send the selected mode or status back, report failures
 * in a ResultBox and track status sends. JudgingScreenTimeModel checks for timed screen conditions
 * and, when there are none, opens a modal dialog for setting them.
 */
using brireria.Core.Device.Control.CommonModel;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class BlackScreenViewVM : UiDeviceSelectedViewModel
    {
        #region 属性
        /// <summary>
        /// BlackChecked and NormalChecked form a pair; after a successful read one is the negation
        /// of the other.
        /// </summary>
        private bool _blackChecked = true;
        public bool BlackChecked
        {
            get { return _blackChecked; }
            set { SetProperty(ref _blackChecked, value); }
        }
        private bool _normalChecked = true;
        public bool NormalChecked
        {
            get { return _normalChecked; }
            set { SetProperty(ref _normalChecked, value); }
        }
        /// <summary>
        /// ManualState and AutoState are set together from the device mode; SetScreenInfo reads
        /// only ManualState to decide what to send.
        /// </summary>
        private bool _manualState = true;
        public bool ManualState
        {
            get { return _manualState; }
            set { SetProperty(ref _manualState, value); }
        }
        private bool _autoState = false;
        public bool AutoState
        {
            get { return _autoState; }
            set { SetProperty(ref _autoState, value); }
        }
        private bool _controlEnable = true;
        public bool ControlEnable
        {
            get { return _controlEnable; }
            set { SetProperty(ref _controlEnable, value); }
        }
        private ErrorUcvm _errorUCViewMode = new ErrorUcvm();
        public ErrorUcvm ErrorUCViewMode
        {
            get { return _errorUCViewMode; }
            set
            {
                SetProperty(ref _errorUCViewMode, value);
            }
        }
        /// <summary>
        /// Set by the host; JumpPage calls it with EnterEnum.Picture and does nothing when it is
        /// null.
        /// </summary>
        public Action<EnterEnum> NavigateAction { get; set; }
        private ICommand _buttonCommand;
        private ICommand _modeCommand;
        private ICommand _enterCommand;
        #endregion

        /// <summary>
        /// Replaced on each ShowAutoScreentView call, so they refer to the most recently opened
        /// dialog and its view model.
        /// </summary>
        ScreenStateTimeSetView _autoScreenStatusView;
        ScreenStateTimeSetVM _autoScreenStatusVM;

        public BlackScreenViewVM() : base(false)
        {
            if (_errorUCViewMode != null)
            {
                _errorUCViewMode.RetryAction = RetryCommand;
            }
        }
        public ICommand ButtonCommand => _buttonCommand ?? (_buttonCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(SetValueCommand, (arg) => true));

        public ICommand ModeCommand => _modeCommand ?? (_modeCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(SetModeCommand, (arg) => true));
        public ICommand EnterCommand => _enterCommand ?? (_enterCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(JumpPage, (arg) => true));
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
        }
        public void GetBlackScreenState()
        {
            // The controls are re-enabled only when both the mode read and the status read
            // succeed.
            ControlEnable = false;
            ErrorUCViewMode.SetWorking();
            GetBlackScreenModel();
        }
        /// <summary>
        /// Resolves true when the device reports at least one timing condition. Otherwise it
        /// resolves false and then opens the timing dialog, passing confirmAction to it. If the
        /// callback has not completed the task within 2 seconds, WaitAsync throws an
        /// OperationCanceledException instead of returning a value.
        /// </summary>
        public async Task<bool> JudgingScreenTimeModel(Action confirmAction)
        {
            // 创建2秒后自动取消的令牌
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            var tcs = new TaskCompletionSource<bool>();
            ScreenStatusService.Instance.GetTimingScreenState((result) =>
            {
                if ((result != null && result.IsSuccess) && result != null && result.Data != null)
                {
                    if (result.Data?.Conditions.Count > 0)
                    {
                        tcs.SetResult(true);
                        return;
                    }
                }
                tcs.SetResult(false);
                // Completing the task first means the awaiting caller gets false without waiting
                // for the modal dialog to close.
                ShowAutoScreentView(confirmAction);
            });
            // 等待任务完成或取消
            return await tcs.Task.WaitAsync(cts.Token);
        }



        #region 黑屏状态
        private void GetBlackScreenModel()
        {
            ScreenStatusService.Instance.GetModel((result) =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    UpdateBlackScreenModel(true, result.Data.AdjustModel);
                }
                else
                {
                    // A failed mode read passes MANUALLY, but the failure branch of
                    // UpdateBlackScreenModel does not use it; it only marks the panel failed.
                    UpdateBlackScreenModel(false, AdjustModel.MANUALLY);
                }
            });
        }

        /// <summary>
        /// 更新模式+获取屏幕状态
        /// </summary>
        /// <param name="isSuccess"></param>
        /// <param name="mode"></param>
        private void UpdateBlackScreenModel(bool isSuccess, AdjustModel mode)
        {
            if (isSuccess)
            {
                switch (mode)
                {
                    case AdjustModel.MANUALLY:
                        ManualState = true;
                        AutoState = false;
                        break;
                    case AdjustModel.AUTO:
                        ManualState = false;
                        AutoState = true;
                        break;
                    // Any mode other than MANUALLY or AUTO is shown as manual.
                    default:
                        ManualState = true;
                        AutoState = false;
                        break;
                }
                // The status is read only after a successful mode read, so the two requests run
                // one after the other.
                GetBlackScreenValue();
            }
            else
            {
                ErrorUCViewMode.SetFail();
            }
        }

        /// <summary>
        /// 获取屏幕状态
        /// </summary>
        private void GetBlackScreenValue()
        {
            ScreenStatusService.Instance.GetScreenState((result) =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    UpdateBlackValue(true, result.Data.Status);
                }
                else
                {
                    UpdateBlackValue(false, string.Empty);
                }
            });
        }

        /// <summary>
        /// 更新屏幕状态
        /// </summary>
        /// <param name="isSuccess"></param>
        /// <param name="value"></param>
        private void UpdateBlackValue(bool isSuccess, string value)
        {
            if (isSuccess)
            {
                ErrorUCViewMode.SetSuccess();
                // Any status string other than the upper-case name of StatusModel.NORMAL, such as
                // the BLACK name or an unknown value, counts as black.
                NormalChecked = value == StatusModel.NORMAL.ToString().ToUpper() ? true : false;
                BlackChecked = !NormalChecked;
                ControlEnable = true;
            }
            else
            {
                ErrorUCViewMode.SetFail();
                // On failure the value is empty, so NormalChecked becomes false; BlackChecked is
                // not changed here.
                NormalChecked = value == StatusModel.NORMAL.ToString().ToUpper() ? true : false;
                ControlEnable = false;
            }
        }

        /// <summary>
        /// 设置屏幕模式
        /// </summary>
        private void SetScreenInfo()
        {
            ScreenStatusMode model = new ScreenStatusMode();
            // Only ManualState is checked; any state where it is false is sent as AUTO.
            if (ManualState)
                model.AdjustModel = AdjustModel.MANUALLY;
            else
                model.AdjustModel = AdjustModel.AUTO;           
            SetBlackScreenModel(model);
        }

        /// <summary>
        /// 设置黑屏模式
        /// </summary>
        private void SetBlackScreenModel(ScreenStatusMode model)
        {
            ScreenStatusService.Instance.SetModel(model, (result) =>
            {
                if (result is not { IsSuccess: true })
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenStatus_SwitchFail"), ResultType.Error);

                }

            });
            // This refresh is issued after the SetModel call, outside its callback, so it does not
            // depend on the result of the mode change.
            if (model.AdjustModel == AdjustModel.MANUALLY)//手动模式下获取屏幕状态
            {
                GetBlackScreenValue();
            }
        }

        /// <summary>
        /// 设置屏幕状态
        /// </summary>
        private void SetBlackScreenValue()
        {
            ScreenStatusData statusData = new ScreenStatusData();
            if (NormalChecked)
            {
                // Sends the upper-case enum name, the same form UpdateBlackValue compares against.
                statusData.Status = StatusModel.NORMAL.ToString().ToUpper();
            }
            else
            {
                statusData.Status = StatusModel.BLACK.ToString().ToUpper();
            }

            ScreenStatusService.Instance.SetScreenState(statusData, (result) =>
            {
                var deviceModel = PlayControlService.Instance.DeviceModel;
                var success = result != null && result.IsSuccess;
                // Tracking is recorded for both success and failure, with the device's original
                // message or an empty string.
                MonitorControlTrackingUtil.TrackScreenStatus(ControlPageName.DeviceControl, deviceModel, statusData, success, result?.OriginalMessage ?? string.Empty);
                // A failed send only shows an error; NormalChecked and BlackChecked keep the
                // user's selection.
                if (success != true)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenStatus_SendFail"), ResultType.Error);
                }
            });
        }


        /// <summary>
        /// 页面重试
        /// </summary>
        private void RetryCommand()
        {
            GetBlackScreenState();
        }
        #endregion

        #region Command

        private void SetValueCommand(object obj)
        {
            SetBlackScreenValue();
        }

        private void SetModeCommand(object obj)
        {
            SetScreenInfo();
        }
        private void JumpPage(object obj)
        {
           NavigateAction?.Invoke(EnterEnum.Picture);
        }

        private void ShowAutoScreentView(Action confirmAction = null)
        {
            _autoScreenStatusView = new ScreenStateTimeSetView();
            if (confirmAction != null)
            {
                // Without a confirmAction, the view's own ConfirmAction is left as it is.
                _autoScreenStatusView.ConfirmAction = confirmAction;
            }
            // The view's DataContext must be a ScreenStateTimeSetVM, or the cast throws; LoadData
            // runs before ShowDialog, which blocks until the dialog is closed.
            _autoScreenStatusVM = (ScreenStateTimeSetVM)_autoScreenStatusView.DataContext;
            _autoScreenStatusVM.LoadData();
            _autoScreenStatusView.ShowDialog();
        }

        #endregion
    }
}
