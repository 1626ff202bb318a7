/*
 * Monitor-panel power view model that reuses PowerCommonViewModel and reports its load through an
 * ErrorUcvm. GetPowerInfo refreshes PowerConfig, rebuilds the buttons, then reads relay and
 * function power. While it works the view is disabled, and the error view moves through working,
 * failed or success. Retry reruns the load, and EnterCommand hands navigation to NavigateAction.
 */
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using Brireria.UI.Common.View;
using Brireria.Bll.Device.Control;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.Common.Enum;
using System.Windows;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.Common.Component;
using Base.MessageCenter;
using Brireria.Bll.Device.Model.AMT.Enums;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// 电源控制  供设备监控部分展示使用
    /// </summary>
    public class PowerViewMode : PowerCommonViewModel
    {
        private ErrorUcvm _errorUCViewMode;
        private bool _isLoading;
        private ICommand? _enterCommand;
        private bool _enable = true;
        public bool Enable
        {
            get { return _enable; }
            set { SetProperty(ref _enable, value); }
        }
        public ErrorUcvm ErrorUCViewMode
        {
            get { return _errorUCViewMode; }
            set { SetProperty(ref _errorUCViewMode, value); }
        }
        public Action<EnterEnum> NavigateAction { get; set; }
        public ICommand EnterCommand
        {
            get
            {
                // Cached on first read, unlike the other command getters here, which build a new
                // command on each read.
                return _enterCommand ??= new DelegateCommand<object>(JumpPage, (arg) => true);
            }
        }
        public ICommand ModeSwitch
        {
            get { return new DelegateCommand<string>(OnModeSwitch); }
        }
        public ICommand OpenCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(OnOpenCommand); }
        }
        public ICommand CloseCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(OnCloseCommand); }
        }
        public PowerViewMode()
        {
            _errorUCViewMode = new ErrorUcvm();
            _errorUCViewMode.RetryAction = RetryCommand;
        }

        public async Task GetPowerInfo()
        {
            // Returns at once while a load is running; every exit path below resets the flag.
            if (_isLoading)
            {
                return;
            }
            _isLoading = true;
            //第一次调用为空。在models中有调用，确保特点保后用最新能力集
            if (PowerService.Instance.GetPowerConfig() != null)
            {
                PowerConfig = PowerService.Instance.GetPowerConfig();
            }
            // Stays false after any failure, so the buttons remain disabled until a retry
            // succeeds.
            Enable = false;
            _errorUCViewMode.SetWorking();
            // Cleared because GetMode only appends buttons.
            PowerButtonModels.Clear();
            if (!await GetMode())
            {
                _isLoading = false;
                _errorUCViewMode.SetFail();
                return;
            }
            // Relay and function power are read only when the config enables them, and each
            // failure stops the load and shows the failed state.
            if (PowerConfig != null && PowerConfig.RelayPower && !await GetRelayPowerInfo())
            {
                _isLoading = false;
                _errorUCViewMode.SetFail();
                return;
            }
            if (PowerConfig != null && PowerConfig.FunctionPower && !await GetFunPowerInfo())
            {
                _isLoading = false;
                _errorUCViewMode.SetFail();
                return;
            }
            Enable = true;
            _errorUCViewMode.SetSuccess();
            _isLoading = false;
        }

        private void RetryCommand()
        {
            // Not awaited; a retry during a running load is ignored by the busy check.
            GetPowerInfo();
        }
        private void JumpPage(object obj)
        {
            NavigateAction?.Invoke(EnterEnum.Power);
        }
    }
}
