/*
 * Shared base for the cards on the monitor home settings page: it holds the bindable card state
 * and turns a card or "more" click into a tracking event plus navigation to the details page. That
 * state covers the title, icon, error, loading, status text and time-sync badge. A subclass
 * supplies GetDetailsPageViewType, which picks both the details view and, through
 * GetCardClickOperationType, the tracking operation. It can add navigation parameters via
 * AddDetailsPageParam and override either click handler. Property changes go through SetProperty
 * from AbsSettingViewModel.
 */
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public abstract class AbsSettingItemViewModel : AbsSettingViewModel
    {
        private bool _isSingleZoneButton = true;
        /// <summary>
        /// 是否单个按钮
        /// </summary>
        public bool IsSingleZoneButton
        {
            get
            {
                return _isSingleZoneButton;
            }
            set
            {
                SetProperty(ref _isSingleZoneButton, value);
            }
        }
        private bool _isError = false;
        /// <summary>
        /// 是否错误
        /// </summary>
        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                SetProperty(ref _isError, value);
            }
        }

        private string _title = string.Empty;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        private ImageSource _leftUpImagePath;
        /// <summary>
        /// 左上角图片地址
        /// </summary>
        public ImageSource LeftUpImagePath
        {
            get
            {
                return _leftUpImagePath;
            }
            set
            {
                SetProperty(ref _leftUpImagePath, value);
            }
        }

        private string _timeSynchronizationModeToolTipText;
        /// <summary>
        /// 时间同步方式的提示信息
        /// </summary>
        public string TimeSynchronizationModeToolTipText
        {
            get
            {
                return _timeSynchronizationModeToolTipText;
            }
            set
            {
                SetProperty(ref _timeSynchronizationModeToolTipText, value);
            }
        }

        /// <summary>
        /// 是否显示右上角时间同步方式图片
        /// </summary>
        private bool isDisplayTimeSynchronizationModeImage = false;
        public bool IsDisplayTimeSynchronizationModeImage
        {
            get => isDisplayTimeSynchronizationModeImage;
            set
            {
                SetProperty(ref isDisplayTimeSynchronizationModeImage, value);
            }
        }

        private string _currentStatusDesc = string.Empty;
        /// <summary>
        /// 当前状态描述
        /// </summary>
        public string CurrentStatusDesc
        {
            get
            {
                return _currentStatusDesc;
            }
            set
            {
                SetProperty(ref _currentStatusDesc, value);
            }
        }

        private object _currentStatus;
        /// <summary>
        /// This is protected and typed as object, so each subclass decides what status value it
        /// stores. Because it is not public, WPF bindings cannot reach it.
        /// </summary>
        protected object CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                SetProperty(ref _currentStatus, value);
            }
        }

        private bool _isLoading = false;
        /// <summary>
        /// 是否加载中
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }

        private ICommand _cardClickCommand;
        /// <summary>
        /// 卡片点击事件
        /// </summary>
        public ICommand CardClickCommand
        {
            // The command is created on first read and cached, so the view always gets the same
            // instance, and it is always executable.
            get
            {
                if (_cardClickCommand == null)
                {
                    _cardClickCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCardClickAction, arg => true);
                }
                return _cardClickCommand;
            }
        }

        /// <summary>
        /// This is lazily cached the same way as CardClickCommand.
        /// </summary>
        private ICommand _moreClickCommand;
        /// <summary>
        /// 进入子页面
        /// </summary>
        public ICommand MoreClickCommand
        {
            get
            {
                if (_moreClickCommand == null)
                {
                    _moreClickCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnMoreClickAction, arg => true);
                }
                return _moreClickCommand;
            }
        }

        protected abstract MonitorHomeSettingDetailsViewType GetDetailsPageViewType();

        /// <summary>
        /// By default a card click behaves exactly like the more button. Overriding this lets a
        /// card react differently while keeping the more button's navigation.
        /// </summary>
        protected virtual void OnCardClickAction(object obj)
        {
            OnMoreClickAction(obj);
        }

        protected virtual void OnMoreClickAction(object obj)
        {
            ToNextPage();
        }

        /// <summary>
        /// Tracking is recorded first, passing the GetCardClickOperationType result and amt. The
        /// parameter dictionary is then built with ViewType, the subclass extends it, and
        /// navigation runs last. If MonitorHomeSettingRouter is null, the click is still tracked
        /// but no navigation happens.
        /// </summary>
        private void ToNextPage()
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(GetCardClickOperationType(), amt);
            var para = new Dictionary<string, object>()
            {
                { "ViewType", GetDetailsPageViewType() }
            };
            AddDetailsPageParam(para);
            RouterManager.Instance.MonitorHomeSettingRouter?.NavigateTo(MonitorHomeSettingNavigationRouterName.Details, para);
        }

        /// <summary>
        /// This is a hook for extra navigation parameters, and the base adds nothing. ViewType is
        /// already present when it is called, so using Add with that key again would throw
        /// ArgumentException.
        /// </summary>
        protected virtual void AddDetailsPageParam(Dictionary<string, object> dictionary) { }

        /// <summary>
        /// Maps the details view to a tracking operation. PowerControl and PowerSchedule share
        /// ClickPowerManagement, and ScreenTempHumidityControl and Conditioner share
        /// PeripheralSettings. Any view type not listed falls back to ClickSystemSetting.
        /// </summary>
        protected virtual TerminalControlOperationType GetCardClickOperationType()
        {
            switch (GetDetailsPageViewType())
            {
                case MonitorHomeSettingDetailsViewType.SignalConfig:
                    return TerminalControlOperationType.ClickVideoSource;
                case MonitorHomeSettingDetailsViewType.VolumeControl:
                    return TerminalControlOperationType.Volume;
                case MonitorHomeSettingDetailsViewType.PowerControl:
                    return TerminalControlOperationType.ClickPowerManagement;
                case MonitorHomeSettingDetailsViewType.ScreenTempHumidityControl:
                    return TerminalControlOperationType.PeripheralSettings;
                case MonitorHomeSettingDetailsViewType.Conditioner:
                    return TerminalControlOperationType.PeripheralSettings;
                case MonitorHomeSettingDetailsViewType.TimeSync:
                    return TerminalControlOperationType.ClickTimeSynchronization;
                case MonitorHomeSettingDetailsViewType.CloudServer:
                    return TerminalControlOperationType.BindCloudPlatform;
                case MonitorHomeSettingDetailsViewType.PowerSchedule:
                    return TerminalControlOperationType.ClickPowerManagement;
                case MonitorHomeSettingDetailsViewType.SystemSetting:
                    return TerminalControlOperationType.ClickSystemSetting;
                case MonitorHomeSettingDetailsViewType.AboutScreen:
                    return TerminalControlOperationType.ClickAboutScreen;
                case MonitorHomeSettingDetailsViewType.BrightnessControl:
                    return TerminalControlOperationType.Brightness;
                case MonitorHomeSettingDetailsViewType.ExceptionReminder:
                    return TerminalControlOperationType.ViewDeviceAlarm;
                default:
                    return TerminalControlOperationType.ClickSystemSetting;
            }
        }
    }
}
