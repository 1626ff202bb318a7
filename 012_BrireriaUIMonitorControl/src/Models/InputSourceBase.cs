/*
 * Drives a device's input-source settings panel: it reads the switching mode, the available input
 * sources and their resolutions through VideoSourceService, turns them into InputSourceModels and
 * bound selection state, and writes source switches, zoom and resolution changes back. Two device
 * protocols run side by side: V1 builds an internal source plus an optional HDMI source from
 * separate resolution and EDID reads and sends one combined HDMI config, while V2 reads every
 * source in one call and switches by index. GetInputSourceMode is the entry point and needs
 * TreeDeviceModel set first, since that setter also swaps the WebSocket handlers that refresh or
 * reload the panel when the device reports a source change. Resolution, frame rate, custom size
 * and zoom are compared against a snapshot taken after each load or successful apply, and that
 * comparison drives ApplyEnable. Device requests answer through callbacks, so loading runs as a
 * chain of callbacks and the UI state is set from inside them.
 */
using Base.MessageCenter;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using NodaTime;
using NPOI.Util;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;
using Brireria.UI.Common.Component.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brireria.UI.MonitorControl.Models;

/// <summary>
/// Bound view model for one device's input-source panel; the public properties feed the view, and
/// the private methods send requests through VideoSourceService and update those properties from
/// the callbacks.
/// </summary>
public class InputSourceBase : Brireria.Base.Uitls.Models.ViewModelBase
{
    /// <summary>
    /// The same tag is passed when registering and when unregistering the three WebSocket topic
    /// handlers, so the two calls refer to the same handlers.
    /// </summary>
    private const string InputSourceChangeWsTag = "InputSourceChange";
    /// <summary>
    /// Snapshot of the last loaded or applied resolution, frame rate, width, height and zoom; each
    /// editing setter compares against it to set ApplyEnable, and while it is null ApplyEnable
    /// stays false because of the ?? false.
    /// </summary>
    private OldInputSourceConfig _oldInputSourceConfig;

    /// <summary>
    /// Set through Version, which selects the V1 or V2 path for every later read and write.
    /// </summary>
    private InputSourceVersion _version;

    /// <summary>
    /// 是否默认支持输入源缩放功能
    /// </summary>
    private bool _isSupportInputSourceScale { get; set; }

    /// <summary>
    /// 是否有获取到源配置
    /// </summary>
    public bool HaveSourceConfig { get; set; }

    /// <summary>
    /// Localized label of the custom-resolution entry, read from resources on each access; it also
    /// serves as the marker value compared in SelectResolution, CustomResolution and
    /// IsCustomResolution.
    /// </summary>
    internal static string Customerstr => ResourceDictionaryManager.GetResource("PlayList_CustomerLayout")!;

    /// <summary>
    /// 输入源版本类型
    /// </summary>
    public InputSourceVersion Version
    {
        get => _version;
        set
        {
            SetProperty(ref _version, value);
            // Every assignment, V1 or V2, hides the plain frame rate text and shows the frame rate
            // combo box.
            FramStrVis = Visibility.Collapsed;
            FramComboxVis = Visibility.Visible;
        }
    }

    private InputSourceType _isTypeChecked;
    /// <summary>
    /// 输入源选择类型，手动与定时
    /// </summary>
    public InputSourceType IsTypeChecked
    {
        get => _isTypeChecked;
        set
        {
            SetProperty(ref _isTypeChecked,value);
            // Only Manual enables the source-type inputs; Automatic or any other value disables
            // them.
            if (value == InputSourceType.Manual)
            {
                InputTypeEnable = true;
            }
            else
            {
                InputTypeEnable = false;
            }
        }
    }

    private Visibility _isHDMITypeVisible;
    public Visibility IsHDMITypeVisible
    {
        get => _isHDMITypeVisible;
        set
        {
            SetProperty(ref _isHDMITypeVisible, value);
        }
    }

    private Visibility _isSetTimeVisible;
    public Visibility IsSetTimeVisible
    {
        get => _isSetTimeVisible;
        set
        {
            SetProperty(ref _isSetTimeVisible, value);
        }
    }

    private bool _controlEnable;
    public bool ControlEnable
    {
        get => _controlEnable;
        set
        {
            SetProperty(ref _controlEnable, value);
        }
    }

    private bool _inputTypeEnable;
    public bool InputTypeEnable
    {
        get => _inputTypeEnable;
        set
        {
            SetProperty(ref _inputTypeEnable, value);
        }
    }

    private bool _applyBtnEnable;
    public bool ApplyBtnEnable
    {
        get => _applyBtnEnable;
        set
        {
            SetProperty(ref _applyBtnEnable, value);
        }
    }

    private ErrorUcvm? _errorUCViewMode;
    public ErrorUcvm? ErrorUCViewMode
    {
        get => _errorUCViewMode;
        set
        {
            SetProperty(ref _errorUCViewMode, value);
        }
    }

    private TreeDeviceItemModel? _deviceModel;

    public TreeDeviceItemModel TreeDeviceModel
    {
        get => _deviceModel!;
        set
        {
            // The old device's handlers are unregistered by its serial number before the field
            // changes, and the new device is registered after; in the other order the new device's
            // handlers would be removed.
            this.UnRegisterChangeSourceEvent(_deviceModel);
            SetProperty(ref _deviceModel, value);
            this.RegisterChangeSourceEvent(value);
        }
    }

    private ObservableCollection<InputSourceModel>? _inputSourceModels;
    /// <summary>
    /// 显示用的输入源模型集合
    /// </summary>
    public ObservableCollection<InputSourceModel>? InputSourceModels
    {
        get => _inputSourceModels;
        set
        {
            SetProperty(ref _inputSourceModels, value);
        }
    }

    private ObservableCollection<InputSourceModel>? _configInputSourceModels;
    /// <summary>
    /// 当没有更新源信息前源数据集合
    /// </summary>
    public ObservableCollection<InputSourceModel>? ConfigInputSourceModels
    {
        get => _configInputSourceModels;
        set
        {
            SetProperty(ref _configInputSourceModels, value);
        }
    }

    private ICommand? _sourceSelectCommand;
    public ICommand SourceSelectCommand
    {
        get
        {
            // Each command is created on first read and cached in its field; its CanExecute
            // accepts every argument.
            return _sourceSelectCommand ??= new DelegateCommand<object>(SelectCommand, arg => true);
        }
    }

    private ICommand? _inputSourceModeSelectCommand;
    public ICommand InputSourceModeSelectCommand
    {
        get
        {
            return _inputSourceModeSelectCommand ??= new DelegateCommand<object>(InputModeSelectCommand, arg => true);
        }
    }

    private ICommand? _inputSourceTimeCommand;
    public ICommand InputSourceTimeCommand
    {
        get
        {
            return _inputSourceTimeCommand ??= new DelegateCommand<object>(TimeCommand, arg => true);
        }
    }

    /// <summary>
    /// Replaced each time ShowTimeView opens the timing dialog; the view model is taken from the
    /// view's DataContext.
    /// </summary>
    private InputSourceTimeSetView? _timeSetView;
    private InputSourceTimeSetVM? _timeSetVM;

    /// <summary>
    /// Numeric V1 source id, cast from the device's VideoSource field and sent back as the source
    /// index when the mode or zoom changes.
    /// </summary>
    private InputSourceV1 _inputSourceV1;

    /// <summary>
    /// 输入源类型 V1.0
    /// </summary>
    public InputSourceV1 InputSourceTypeV1
    {
        get => _inputSourceV1;
        set
        {
            SetProperty(ref _inputSourceV1 , value);
        }
    }

    private string? _inSideResolutionStr;
    /// <summary>
    /// 内部源分辨率
    /// </summary>
    public string? InSideResolutionStr
    {
        get => _inSideResolutionStr;
        set
        {
            SetProperty(ref _inSideResolutionStr , value);
        }
    }

    public string? InSideResStr { set;get; }

    public string? HdmiResStr { set; get; }

    private string? _hdmiResolutionStr;
    /// <summary>
    /// HDMI分辨率
    /// </summary>
    public string? HDMIResolutionStr
    {
        get => _hdmiResolutionStr;
        set
        {
            SetProperty(ref _hdmiResolutionStr, value);
        }
    }

    /// <summary>
    /// Read from the device's resolution config in GetInputSourceMode; when true, a custom size is
    /// first checked with the device through SetCustomizeBase(false), and when false SetCustomize
    /// goes straight to the reboot confirmation.
    /// </summary>
    private bool _recommendCustomResolution;
    /// <summary>
    /// When true, applying a preset internal resolution goes through the custom-resolution path
    /// with the preset's width and height instead of SetRecommended.
    /// </summary>
    private bool _recommendCustomResolutionReboot;

    /// <summary>
    /// Source most recently passed to SelectCommand; a second click on the same model is ignored
    /// unless forceChange is set.
    /// </summary>
    private InputSourceModel? _checkedSourceModel;

    private InputSourceModel? _selectSourceModel;
    /// <summary>
    /// 当前选中的输入源
    /// </summary>
    public InputSourceModel? SelectSourceModel
    {
        get => _selectSourceModel;
        set
        {
            SetProperty(ref _selectSourceModel, value);
            // SourceChanged fires on every assignment, including when the same model is assigned
            // again.
            this.SourceChanged?.Invoke();
        }
    }

    private ErrorUcvm? _errorViewMode;
    public ErrorUcvm? ErrorViewMode
    {
        get => _errorViewMode;
        set
        {
            SetProperty(ref _errorViewMode, value);
        }
    }

    private bool _controlViewEnable;
    public bool ControlViewEnable
    {
        get => _controlViewEnable;
        set
        {
            SetProperty(ref _controlViewEnable, value);
        }
    }

    private ICommand? _selectChangeCommand;
    public ICommand SelectChangeCommand
    {
        get
        {
            return _selectChangeCommand ??= new DelegateCommand<object>(SelectConfigCommand, arg => true);
        }
    }

    private ICommand? _widthChangeCommand;
    public ICommand WidthChangeCommand
    {
        get
        {
            return _widthChangeCommand ??= new DelegateCommand<object>(WidthCommand, arg => true);
        }
    }

    private ICommand? _heightChangeCommand;
    public ICommand HeightChangeCommand
    {
        get
        {
            return _heightChangeCommand ??= new DelegateCommand<object>(HeightCommand, arg => true);
        }
    }

    private ICommand? _applyCommand;
    public ICommand ApplyCommand
    {
        get
        {
            return _applyCommand ??= new DelegateCommand<object>(ApplySendCommand, arg => true);
        }
    }

    private ObservableCollection<string>? _inRefreshRateList;
    public ObservableCollection<string>? InRefreshRateList
    {
        get => _inRefreshRateList;
        set
        {
            SetProperty(ref _inRefreshRateList, value);
        }
    }

    public List<string>? InRefreshRateListTemp { set; get; }

    private ObservableCollection<string>? _inResolutionsList;
    public ObservableCollection<string>? InResolutionsList
    {
        get => _inResolutionsList;
        set
        {
            // Assigning the same collection again returns early, so its CollectionChanged handler
            // is not attached twice.
            if (ReferenceEquals(_inResolutionsList, value))
            {
                return;
            }

            // 取消旧集合的事件订阅
            if (_inResolutionsList != null)
            {
                // Detaching from the old list stops a replaced collection from changing the detail
                // section visibility.
                _inResolutionsList.CollectionChanged -= OnResolutionListCollectionChanged;
            }

            // A null value is replaced by an empty collection, so after any assignment the field
            // is non-null for the Add calls and the visibility check that follow.
            var collection = value ?? new ObservableCollection<string>();
            SetProperty(ref _inResolutionsList, collection);

            // 订阅新集合的变化事件
            _inResolutionsList.CollectionChanged += OnResolutionListCollectionChanged;
            
            // Recomputed here because a new collection may arrive already filled, which raises no
            // CollectionChanged.
            UpdateResolutionDetailSectionVis();
        }
    }

    private string? _customResolution;
    public string? CustomResolution
    {
        get => _customResolution;
        set
        {
            SetProperty(ref _customResolution, value);
        }
    }

    private string? _selectResolution;

    public string? SelectResolution
    {
        get => _selectResolution;
        set
        {
            // A null or blank value becomes the custom entry when custom resolution is offered,
            // and is otherwise ignored, leaving the previous selection in place.
            if (string.IsNullOrWhiteSpace(value))
            {
                if (CustomResolution == Customerstr)
                {
                    value = Customerstr;
                }
                else
                {
                    return;
                }
            }
            SetProperty(ref _selectResolution, value);
            // The custom entry is recognised only by comparing with the localized label.
            var IsCustom = value == Customerstr;
            if (IsCustom && CustomResolution != Customerstr)
            {
                CustomResolution = Customerstr;
            }
            CustomResolutionVis = IsCustom ? Visibility.Visible : Visibility.Collapsed;
            // ApplyEnable is computed with the new resolution but the old frame rate; the
            // FrameRateStr assignment below recomputes it once the rate list is rebuilt.
            ApplyEnable = _oldInputSourceConfig?.IsConfigChanged(value, FrameRateStr, CustomerWidth, CustomerHeight, ZoomState) ?? false;
            if (value == null)
            {
                return;
            }
            if (SelectSourceModel == null)
            {
                NLogHelper.LogInfo("SelectSourceModel内源对象为空");
                return;
            }
            if (IsCustom)
            {
                // For the custom entry, the rates come from the source's SourceFPS. Example:
                // SourceFPS [30, 60] and CustomRate 59.94 give ["30Hz", "60Hz"]; Math.Round makes
                // 60 and the first entry containing "60" is chosen, and if no entry contains the
                // rounded rate the first one is used.
                var videoSource = SelectSourceModel.VideoSourceInfo;
                InRefreshRateList = new(videoSource?.SourceFPS?.Select(x => $"{x}Hz") ?? Array.Empty<string>());
                if (InRefreshRateList.Count > 0)
                {
                    FrameRateStr = InRefreshRateList.FirstOrDefault(x => x.Contains(Math.Round(SelectSourceModel.CustomRate).ToString())) ?? InRefreshRateList[0];
                }
            }
            else
            {
                // For a preset, the refresh rates come from the SorResolutions entry whose
                // ResolutionStr equals the selected text exactly.
                var sorResolutions = SelectSourceModel.SorResolutionsList.FirstOrDefault(r => r.ResolutionStr == value);
                if (sorResolutions == null || sorResolutions.RefreshRates.Count == 0)
                {
                    InResolutionsList = [];
                    InRefreshRateList = [];
                    InResolutionsList.Add("---");
                    InRefreshRateList.Add("---");
                    // The backing field is written directly so this setter does not run again for
                    // "---", and the notification is raised by hand two lines below; replacing
                    // both lists with a lone "---" also collapses the detail section, since "---"
                    // is not a valid option.
                    _selectResolution = "---";
                    FrameRateStr = "---";
                    this.RaisePropertyChanged(nameof(SelectResolution));
                    return;
                }

                // Example: RefreshRates [60, 30] yields ["60Hz", "30Hz"] and FrameRateStr becomes
                // "60Hz", the first in device order.
                InRefreshRateList = [];
                foreach (var rate in sorResolutions.RefreshRates)
                {
                    InRefreshRateList.Add($"{rate}Hz");
                }

                if (InRefreshRateList.Count > 0)
                {
                    FrameRateStr = InRefreshRateList[0];
                }
            }
        }
    }

    /// <summary>
    /// 是否选中的是自定义分辨率
    /// </summary>
    public bool IsCustomResolution
    {
        // Computed on each read; no change notification is raised for it.
        get => SelectResolution == Customerstr;
    }

    private Visibility _resolutionVis;

    public Visibility ResolutionVis
    {
        get => _resolutionVis;
        set
        {
            SetProperty(ref _resolutionVis, value);
            // Hiding the preset list forces the custom inputs visible; showing it leaves
            // CustomResolutionVis unchanged.
            if (value != Visibility.Visible)
            {
                CustomResolutionVis = Visibility.Visible;
            }
        }
    }

    private Visibility _resolutionDetailSectionVis;
    /// <summary>
    /// 分辨率详情区域可见性（分辨率为空时隐藏）
    /// </summary>
    public Visibility ResolutionDetailSectionVis
    {
        get => _resolutionDetailSectionVis;
        set
        {
            SetProperty(ref _resolutionDetailSectionVis, value);
        }
    }

    private bool _IsRecommendResolutionEnable;
    public bool IsRecommendResolutionEnable
    {
        get => _IsRecommendResolutionEnable;
        set
        {
            SetProperty(ref _IsRecommendResolutionEnable, value);
        }
    }

    private bool _isFreshRateEnable;
    public bool IsFreshRateEnable
    {
        get => _isFreshRateEnable;
        set
        {
            SetProperty(ref _isFreshRateEnable, value);
        }
    }

    private Visibility _customResolutionVis;

    public Visibility CustomResolutionVis
    {
        get => _customResolutionVis;
        set
        {
            SetProperty(ref _customResolutionVis, value);
        }
    }

    private string _customerWidthPlaceholderText;

    public string CustomerWidthPlaceholderText
    {
        get => _customerWidthPlaceholderText;
        set
        {
            SetProperty(ref _customerWidthPlaceholderText, value);
        }
    }

    private string _customerHeightPlaceholderText;

    public string CustomerHeightPlaceholderText
    {
        get => _customerHeightPlaceholderText;
        set
        {
            SetProperty(ref _customerHeightPlaceholderText, value);
        }
    }

    private string _frameRateStr;

    public string FrameRateStr
    {
        get => _frameRateStr;
        set
        {
            SetProperty(ref _frameRateStr, value);
            // FrameRateStr, CustomerWidth, CustomerHeight and ZoomState each recompute ApplyEnable
            // by passing their own new value with the other four current values; with no snapshot
            // yet, Apply stays disabled.
            ApplyEnable = _oldInputSourceConfig?.IsConfigChanged(SelectResolution, value, CustomerWidth, CustomerHeight, ZoomState) ?? false;
        }
    }

    private int _customerWidth;

    public int CustomerWidth
    {
        get => _customerWidth;
        set
        {
            SetProperty(ref _customerWidth, value);
            ApplyEnable = _oldInputSourceConfig?.IsConfigChanged(SelectResolution, FrameRateStr, value, CustomerHeight, ZoomState) ?? false;
            // Width and height edits also re-evaluate the scale boundary tip.
            UpdateScaleBoundaryTipState();
        }
    }

    private int _customerHeight;

    public int CustomerHeight
    {
        get => _customerHeight;
        set
        {
            SetProperty(ref _customerHeight, value);
            ApplyEnable = _oldInputSourceConfig?.IsConfigChanged(SelectResolution, FrameRateStr, CustomerWidth, value, ZoomState) ?? false;
            UpdateScaleBoundaryTipState();
        }
    }

    private Visibility _framStrVis;

    public Visibility FramStrVis
    {
        get => _framStrVis;
        set
        {
            SetProperty(ref _framStrVis, value);
        }
    }

    private Visibility _framComboxVis;

    public Visibility FramComboxVis
    {
        get => _framComboxVis;
        set
        {
            SetProperty(ref _framComboxVis, value);
        }
    }

    private ICommand? _zoomCommand;
    public ICommand ZoomCommand
    {
        get
        {
            return _zoomCommand ??= new DelegateCommand<object>(ZoomChageCommand, arg => true);
        }
    }

    private bool _zoomState;

    public bool ZoomState
    {
        get => _zoomState;
        set
        {
            SetProperty(ref _zoomState, value);
            ApplyEnable = _oldInputSourceConfig?.IsConfigChanged(SelectResolution, FrameRateStr, CustomerWidth, CustomerHeight, value) ?? false;
        }
    }

    private bool _zoomVisibility;

    public bool ZoomVisibility
    {
        get => _zoomVisibility;
        set
        {
            SetProperty(ref _zoomVisibility, value);
        }
    }

    private bool _scaleBoundaryTipVisibility;
    /// <summary>
    /// 是否显示缩放边界提示 Icon
    /// </summary>
    public bool ScaleBoundaryTipVisibility
    {
        get => _scaleBoundaryTipVisibility;
        set
        {
            SetProperty(ref _scaleBoundaryTipVisibility, value);
        }
    }

    private string _scaleBoundaryTipText;
    /// <summary>
    /// 缩放边界提示文本
    /// </summary>
    public string ScaleBoundaryTipText
    {
        get => _scaleBoundaryTipText;
        set
        {
            SetProperty(ref _scaleBoundaryTipText, value);
        }
    }

    private bool isLoadingWH;
    private readonly List<int> InsideFre;
    private readonly List<int> OutsideFre;

    private bool _applyEnable;

    public bool ApplyEnable
    {
        get => _applyEnable;
        set
        {
            SetProperty(ref _applyEnable, value);
        }
    }

    private bool _isSupportHdmi;
    public bool IsSupportHdmi
    {
        get => _isSupportHdmi;
        set
        {
            SetProperty(ref _isSupportHdmi, value);
        }
    }

    private bool _showSourceLinkState;

    public bool ShowSourceLinkState
    {
        get => _showSourceLinkState;
        set
        {
            SetProperty(ref _showSourceLinkState, value);
        }
    }

    private bool _isAutoModel;

    public bool IsAutoModel
    {
        get => _isAutoModel;
        set
        {
            SetProperty(ref _isAutoModel, value);
        }
    }

    private bool _isDisplayHDMIOutputModel;

    public bool IsDisplayHDMIOutputModel
    {
       get
            {
                return _isDisplayHDMIOutputModel;
            }
       set
            {
                // Unlike the other properties, this raises PropertyChanged on every assignment,
                // even when the value is unchanged.
                _isDisplayHDMIOutputModel = value;
                this.RaisePropertyChanged(nameof(IsDisplayHDMIOutputModel));
            }
    }

    /// <summary>
    /// V1 HDMI config as last read and merged with the switch policy; SetInputSourceModeV1 edits it
    /// in place and sends it, and the timing dialog writes its conditions here.
    /// </summary>
    private VideoSourceConfigData? tempConfigData;
    /// <summary>
    /// Separate deep copy of the last known V1 timing conditions, restored when a switch to
    /// Automatic finds none in tempConfigData.
    /// </summary>
    private List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>? _preservedV1TimingConditions;

    /// <summary>
    /// Raised on every SelectSourceModel assignment and on each load failure.
    /// </summary>
    public Action SourceChanged { set; get; }
    /// <summary>
    /// Set by CloseSettingDialog to record whether the dialog's owner should reload after closing.
    /// </summary>
    public bool IsNeedReload = false;
    /// <summary>
    /// One-shot close callback; CloseSettingDialog clears it after invoking it.
    /// </summary>
    public Action? CloseDialogAction { get; set; }

    /// <summary>
    /// Filled by GetInputSourceInfoList with a copy of the selected source once that source reports
    /// a nonzero size.
    /// </summary>
    private VideoSourceInfo? customVideoSource;

    /// <summary>
    /// Entry point for loading the panel; TreeDeviceModel must be set first because its device
    /// model is dereferenced below without a check. With isInit true both the source and config
    /// panels show their working state and controls are disabled; SetHDMIResolutionInfo passes
    /// false so the panel reloads without that reset.
    /// </summary>
    public void GetInputSourceMode(bool isInit = true)
    {
        string sn = this._deviceModel?.DeviceModel?.Sn ?? string.Empty;
        NLogHelper.LogInfo($"[InputSourceBase][GetInputSourceMode] start isInit={isInit}, sn={sn}, version={this._version}");
        if(isInit)
        {
            ControlEnable = false;
            ErrorUCViewMode?.SetWorking();
            ControlViewEnable = false;
            ErrorViewMode?.SetWorking();
        }

        // The HDMI output mode section is shown only when the device config exists and has
        // CustomVideoSourceModeSwitching set.
        IsDisplayHDMIOutputModel = this._deviceModel.DeviceModel.SFConfig != null && this._deviceModel.DeviceModel.SFConfig.ConfigInfo.Resolution.CustomVideoSourceModeSwitching;

        if (IsDisplayHDMIOutputModel)
        {
            // The mode read is started but not awaited; IsAutoModel is set in the continuation
            // whenever the result arrives, independent of the source loading below, by comparing
            // with OutSideSourceFirst.GetHashCode(), the same form SetVideoSouthMode writes.
            VideoSourceService.Instance.GetVideoSouthModeAsync().ContinueWith(result =>
            {
                if(result.Result.IsSuccess)
                {
                    IsAutoModel = result.Result.Data == VideoSouthModes.OutSideSourceFirst.GetHashCode();
                    return;
                }

            });
        }
        
        if (DeviceInfoVerify())
        {
            if (this._deviceModel.DeviceModel.SFConfig == null)
            {
                ShowSourceLinkState = false;
                return;
            }
            ShowSourceLinkState = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.VideoVersion2;
            // HDMI counts as supported only when both the input-source flag and the video-source
            // flag are set.
            IsSupportHdmi = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.InputSource.IsSupport && this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.IsSupport;
            if (this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.InputSource.HdmiFirst)
            {
                IsHDMITypeVisible = Visibility.Visible;
            }
            else
            {
                IsHDMITypeVisible = Visibility.Collapsed;
            }
            // Timed switching is shown for V2 devices only when TimedSwitch is set, and for V1
            // devices in every case.
            if (this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.VideoVersion2)
            {
                IsSetTimeVisible = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.TimedSwitch ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                IsSetTimeVisible = Visibility.Visible;
            }
            // These three flags are cached here for the later zoom and apply decisions.
            this._isSupportInputSourceScale = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.VideoScale.FullScreen;
            _recommendCustomResolution = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.Resolution.RecommendCustomResolution;
            _recommendCustomResolutionReboot = this._deviceModel.DeviceModel.SFConfig.ConfigInfo.Resolution.RecommendCustomResolutionReboot;

            // VideoVersion2 selects the V2 protocol; every other verified device uses V1.
            if (this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.VideoVersion2)
            {
                NLogHelper.LogInfo("[InputSourceBase][GetInputSourceMode] decide -> VideoSourceInfoV2");
                VideoSourceInfoV2();
                return;
            }

            NLogHelper.LogInfo("[InputSourceBase][GetInputSourceMode] decide -> VideoSourceInfoV1");
            VideoSourceInfoV1();
        }
        else
        {
            // Without a verified video-source config the link state is hidden and the V1 protocol
            // is used.
            ShowSourceLinkState = false;
            VideoSourceInfoV1();
        }
    }

    /// <summary>
    /// Loads the resolution and zoom panel once the sources exist. SetInsideScaleState runs first
    /// so that ReadZoomInfo sees the ZoomVisibility of the currently checked source; V2 then only
    /// reads zoom, while V1 reads the internal preset list.
    /// </summary>
    private void GetInputSourceConfig()
    {
        this.ControlViewEnable = false;
        this.ErrorViewMode?.SetWorking();
        SetInsideScaleState();
        if (Version == InputSourceVersion.V2)
        {
            ReadZoomInfo();
        }
        else
        {
            GetInsideResolutionListV1();
        }
    }

    /// <summary>
    /// 版本2.0
    /// </summary>
    private void VideoSourceInfoV2()
    {
        // V2 loading is two chained reads: the switching mode first, then, on success, the full
        // source report.
        Version = InputSourceVersion.V2;
        VideoSourceService.Instance.GetVideoMode(result =>
        {
            if (result != null && result.IsSuccess)
            {
                var info = result.Data;
                if (info != null)
                {
                    // The device's VideoModeType integer is cast straight to InputSourceType, so
                    // the enum values must match the device's numbering.
                    IsTypeChecked = (InputSourceType)info.VideoModeType;
                    GetInputSourceTypeV2();
                    return;
                }
            }

            // Failure steps shared by the loaders: the source panel shows failure, listeners are
            // told through SourceChanged, and source controls are disabled.
            ErrorUCViewMode?.SetFail();

            SourceChanged?.Invoke();

            ControlEnable = false;

        });
    }

    private void GetInputSourceTypeV2()
    {
        VideoSourceService.Instance.GetALLVideoSourceInfo(result =>
        {
            if (result != null && result.IsSuccess)
            {
                var info = result.Data;
                if (info != null)
                {
                    InitalizeInputSourceModelsV2(info);
                    ErrorUCViewMode?.SetSuccess();
                    ControlEnable = true;
                    // Without HaveSourceConfig the load stops after the source list and the config
                    // panel is not fetched.
                    if (!HaveSourceConfig)
                    {
                        return;
                    }
                    GetInputSourceConfig();
                    return;
                }
            }

            ErrorUCViewMode?.SetFail();

            SourceChanged?.Invoke();

            ControlEnable = false;
        });
    }

    /// <summary>
    /// Sends the current manual or timed mode for V2 devices; the callback only logs success or
    /// shows a failure message, and IsTypeChecked is not changed back on failure.
    /// </summary>
    private void SetInputSourceModeV2()
    {
        var conditionInfo = new VideoMode()
        {
            VideoModeType = (int)IsTypeChecked,
        };

        VideoSourceService.Instance.SetVideoMode(conditionInfo, result =>
        {
            if (result != null && result.IsSuccess)
            {
                NLogHelper.LogInfo("SetInputSourceModeV2 successful");
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeFailedTip"), ResultType.Failure);
        });

        // When the numeric mode is 1 on a V2 device, the source list is reloaded right away,
        // without waiting for the set request's callback.
        if (conditionInfo.VideoModeType == 1)
        {
            if(this._deviceModel?.DeviceModel?.SFConfig?.ConfigInfo.VideoSource.VideoVersion2 != true)
            {
                return;
            }
            GetInputSourceTypeV2();
        }
    }

    /// <summary>
    /// 设置输入源类型 2.0版本
    /// </summary>
    /// <param name="intIndex">输入源索引</param>
    /// <param name="resultAction">结果回调</param>
    private void SetInputSourceTypeV2(int intIndex, Action<bool>? resultAction = null)
    {
        // Switches the device's active source by index, records a tracking entry for the attempt,
        // and on success or failure reports the outcome through resultAction.
        VideoSourceService.Instance.SwitchSource(intIndex, result =>
        {
            var device = this._deviceModel?.DeviceModel;
            bool resultSuccess = result != null && result.IsSuccess;
            string typeText = IsTypeChecked == InputSourceType.Manual ? "手动" : "定时";
            var inputModel = InputSourceModels?.FirstOrDefault(x => x.Index == intIndex);
            // The tracking detail pairs the mode label with the source: the internal label for the
            // internal source, its name otherwise, or the raw index when no model has that index.
            // Example: switching to index 2 named "HDMI 2" in manual mode records the manual label
            // paired with "HDMI 2".
            string inputText = inputModel == null ? intIndex.ToString() : inputModel.IsInside ? "内源" : inputModel.SourceName;
            MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.InputSource, device, resultSuccess, JsonConvert.SerializeObject(new { Detail = new Dictionary<string, string> { { typeText, inputText } } }), result?.OriginalMessage ?? result?.Message ?? string.Empty);

            if (resultSuccess)
            {
                NLogHelper.LogInfo("SetInputSourceTypeV2 successful");
                DelayGetInputSourceInfo();
                resultAction?.Invoke(true);
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            resultAction?.Invoke(false);
        });
    }

    /// <summary>
    /// 延迟获取输入源信息 2.0
    /// </summary>
    private void DelayGetInputSourceInfo()
    {
    }

    /// <summary>
    /// Copies timing conditions field by field into new Condition objects, so the preserved list
    /// and tempConfigData hold separate instances; returns null rather than an empty list for null
    /// or empty input, and callers that need a list replace null with a new one.
    /// </summary>
    private static List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>? CloneVideoSourceConditionList(IReadOnlyList<global::brireria.Core.Device.Control.VideoSource.Model.Condition>? source)
    {
        if (source == null || source.Count == 0)
        {
            return null;
        }

        var list = new List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>(source.Count);
        foreach (var c in source)
        {
            list.Add(new global::brireria.Core.Device.Control.VideoSource.Model.Condition
            {
                Cron = c.Cron,
                Enable = c.Enable,
                Source = c.Source,
                StartTime = c.StartTime,
                EndTime = c.EndTime
            });
        }

        return list;
    }

    /// <summary>
    /// Keeps _preservedV1TimingConditions in step with what the device reports: non-empty
    /// conditions replace the copy, and empty conditions clear it only in Automatic mode, so in
    /// Manual mode a schedule read earlier is kept for SetInputSourceModeV1 to restore.
    /// </summary>
    private void UpdatePreservedV1TimingConditionsFromGet(VideoSourceConfigData videoSource)
    {
        if (videoSource.Conditions != null && videoSource.Conditions.Count > 0)
        {
            _preservedV1TimingConditions = CloneVideoSourceConditionList(videoSource.Conditions);
            return;
        }

        if (videoSource.AdjustMode == (int)InputSourceType.Automatic)
        {
            _preservedV1TimingConditions = null;
        }
    }

    /// <summary>
    /// 版本1.0
    /// </summary>
    private void VideoSourceInfoV1()
    {
        // V1 loading chain: HDMI config, then the internal resolution, then the EDID when HDMI is
        // supported, and finally the source models.
        Version = InputSourceVersion.V1;
        // expectSn is captured now for the policy callback, while the HDMI config callback
        // compares with the device's serial number at the time it runs; in both, a response
        // carrying a different serial number is dropped and a response without one is accepted.
        string expectSn = this._deviceModel!.SN;
        VideoSourceService.Instance.GetHDMIConfig(result =>
        {
            if (result?.Sn != null && !result.Sn.Equals(this._deviceModel!.SN))
            {
                return;
            }

            if (result != null && result.IsSuccess)
            {
                var videoSource = result.Data;
                if (videoSource != null)
                {
                    // Assigning ZoomState and IsTypeChecked here also updates ApplyEnable and
                    // InputTypeEnable through their setters.
                    tempConfigData = videoSource;
                    UpdatePreservedV1TimingConditionsFromGet(videoSource);
                    IsTypeChecked = (InputSourceType)videoSource.AdjustMode;
                    InputSourceTypeV1 = (InputSourceV1)videoSource.VideoSource;
                    ZoomState = videoSource.IsScale;
                    // The switch policy is requested without waiting; the readback publish and the
                    // resolution load below continue at once, so the merged timing conditions may
                    // replace tempConfigData after the source models exist.
                    VideoSourceService.Instance.GetVideoPolicy(policyResult =>
                    {
                        if (policyResult?.Sn != null && !policyResult.Sn.Equals(expectSn))
                        {
                            return;
                        }

                        if (policyResult != null && policyResult.IsSuccess)
                        {
                            var condData = policyResult.Data;
                            if (condData != null)
                            {
                                var merged = ImputSourceConvert.MergeV1HdmiWithSwitchPolicy(tempConfigData, condData);
                                // The merge result replaces tempConfigData only when it is a
                                // different object.
                                if (!ReferenceEquals(merged, tempConfigData))
                                {
                                    tempConfigData = merged;
                                    UpdatePreservedV1TimingConditionsFromGet(merged);
                                }
                            }
                        }
                    });
                    PublishV1ReadbackScreenSourceSwitch(videoSource.VideoSource);
                    GetInsideResolution();
                    return;
                }
            }
            // On failure zoom is cleared and the mode falls back to Manual before the shared
            // failure steps.
            ZoomState = false;
            IsTypeChecked = InputSourceType.Manual;
            ErrorUCViewMode?.SetFail();

            SourceChanged?.Invoke();

            ControlEnable = false;
        });
    }

    /// <summary>
    /// Announces the source the device reported at load time: source 0 is published as internal
    /// with an empty name, any other value with the name "HDMI".
    /// </summary>
    private void PublishV1ReadbackScreenSourceSwitch(int currentSource)
    {
        if (this._deviceModel?.DeviceModel == null)
        {
            return;
        }

        var correlationId = Guid.NewGuid().ToString();
        bool isInternal = currentSource == 0;
        string? name = isInternal ? string.Empty : "HDMI";
        PublishScreenSourceSwitchMessage(isInternal, name, correlationId, "VideoSourceV1ReadBack");
    }

    /// <summary>
    /// 获取显示设备的分辨率(v1.0版本使用)
    /// </summary>
    private void GetInsideResolution()
    {
        // Parses the device's current resolution string, expected as "<width>x<height>p-<rate>".
        // Example: "1920x1080p-60" gives InSideResStr "1920x1080", InSideResolutionStr
        // "1920x1080p@60Hz", and a source 1920 wide and 1080 high at 60.
        VideoSourceService.Instance.GetResolution(result =>
        {
            if (result?.Sn != null && !result.Sn.Equals(this._deviceModel!.SN))
            {
                return;
            }

            if (result != null && result.IsSuccess)
            {
                var info = result.Data;
                if (info != null)
                {
                    InSideResStr = info.Split("p-")[0];
                    InSideResolutionStr = info.Replace("-", "@") + "Hz";
                    // The locals are named the other way round: height takes the first number and
                    // width the second, and the initializer below assigns Width = height and
                    // Height = width, so Width ends up as the first number. int.TryParse writes 0
                    // when parsing fails, so the start values survive only where a parse is
                    // skipped; rate stays 60 when there is no "p-" part.
                    int width = 1080, height = 1920, rate = 60;
                    int.TryParse(InSideResStr.Split('x')[0], out height);
                    if (InSideResStr.Split('x').Length > 1)
                    {
                        int.TryParse(InSideResStr.Split('x')[1], out width);
                    }
                    if (info.Split("p-").Length > 1)
                    {
                        int.TryParse(info.Split("p-")[1], out rate);
                    }
                    // The internal source starts with one preset, its current size and rate, and a
                    // SourceFPS of 60; GetInsideResolutionListV1 later merges the device's
                    // supported list into its presets.
                    var insideSource = new VideoSourceInfo()
                    {
                        Name = "Android",
                        LinkStatus = true,
                        Width = height,
                        Height = width,
                        Rate = rate,
                        ParentId = -1,
                        SourceNum = (int)InputSourceV1.Source_Inside,
                        SourceDepth = 0,
                        HDRMode = 0,
                        ColorSpace = 0,
                        SupportCustomResolution = this._deviceModel.DeviceModel.SFConfig?.ConfigInfo.CustomResolution ?? false,
                        IsInternalSource = true,//内源
                        SupportResolutions = new List<Resolutions>()
                        {
                            new()
                            {
                                Width = height,
                                Height = width,
                                Fps = new int[] { rate }
                            },
                        },
                        SourceFPS = new double[] { 60 },
                    };

                    // The HDMI source is read only when the device supports an HDMI input;
                    // otherwise the list holds just the internal source.
                    if (DeviceInfoVerify() && this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource.InputSource.IsSupport)
                    {
                        GetHDMIResolution(insideSource);
                        return;
                    }
                    InitalizeInputSourceModelsV1(insideSource, null);
                    return;
                }
            }

            ErrorUCViewMode?.SetFail();

            SourceChanged?.Invoke();

            ControlEnable = false;
        });
    }

    /// <summary>
    /// Builds the V1 HDMI source from the EDID config with an empty preset list, so
    /// UpdateResolutionListV1 shows its size in the custom width and height fields.
    /// </summary>
    private void GetHDMIResolution(VideoSourceInfo insideSource)
    {
        VideoSourceService.Instance.GetEDIDConfig(result =>
        {
            if (result?.Sn != null && !result.Sn.Equals(this._deviceModel!.SN))
            {
                return;
            }
            if (result != null && result.IsSuccess)
            {
                var info = result.Data;
                if (info != null)
                {
                    HDMIResolutionStr = $"{info.EDIDWidth}x{info.EDIDHeight}";
                    HDMIResolutionStr = $"{info.EDIDWidth}x{info.EDIDHeight}@{info.FieldRate}Hz";
                    var outSource = new VideoSourceInfo()
                    {
                        Name = "HDMI",
                        LinkStatus = true,
                        Width = info.EDIDWidth,
                        Height = info.EDIDHeight,
                        Rate = info.FieldRate,
                        SourceNum = (int)InputSourceV1.Source_Hdmi,
                        ParentId = -1,
                        SourceDepth = 0,
                        HDRMode = 0,
                        ColorSpace = 0,
                        SupportCustomResolution = false,
                        IsInternalSource = false,
                        SupportResolutions = new List<Resolutions>(),
                    };
                    InitalizeInputSourceModelsV1(insideSource, outSource);
                    return;
                }
            }

            ErrorUCViewMode?.SetFail();
            SourceChanged?.Invoke();
            ControlEnable = false;
        });
    }

    /// <summary>
    /// Sends the whole V1 HDMI config: mode, source index and zoom go in one request, so a mode
    /// change, a source switch and a zoom toggle all pass through here.
    /// </summary>
    private void SetInputSourceModeV1(int sourceIndex, Action<bool>? resultAction = null)
    {
        tempConfigData = tempConfigData ?? new VideoSourceConfigData();

        // Any conditions currently held are saved before the mode is overwritten.
        if (tempConfigData.Conditions != null && tempConfigData.Conditions.Count > 0)
        {
            _preservedV1TimingConditions = CloneVideoSourceConditionList(tempConfigData.Conditions);
        }

        var mode = IsTypeChecked;
        tempConfigData.AdjustMode = (int)mode;
        tempConfigData.VideoSource = sourceIndex;
        tempConfigData.IsScale = _zoomState;

        // Switching to Automatic with no conditions restores the preserved schedule. Example: a
        // device read in Automatic with two conditions, then switched to Manual and read back with
        // none, still gets those two conditions resent when Automatic is chosen again.
        if (mode == InputSourceType.Automatic)
        {
            if (tempConfigData.Conditions == null || tempConfigData.Conditions.Count == 0)
            {
                var preserved = _preservedV1TimingConditions;
                if (preserved != null && preserved.Count > 0)
                {
                    tempConfigData.Conditions = CloneVideoSourceConditionList(_preservedV1TimingConditions) ?? new List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>();
                }
            }
        }

        // resultAction reports the outcome to SelectCommand's result handler when the switch came
        // from there.
        VideoSourceService.Instance.SetHDMIConfig(tempConfigData, result =>
        {
            if (result != null && result.IsSuccess)
            {
                NLogHelper.LogInfo("SetHDMIConfig successful");
                DelayGetInputSourceInfo();
                resultAction?.Invoke(true);
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeFailedTip"), ResultType.Failure);
            resultAction?.Invoke(false);
        });
    }

    /// <summary>
    /// Rebuilds the V1 source list from the internal source and the optional HDMI source, selects
    /// the checked one, and either continues into the config load or enables the controls.
    /// </summary>
    private void InitalizeInputSourceModelsV1(VideoSourceInfo insideSource, VideoSourceInfo? outSource)
    {
        // The internal source is the first entry and starts with IsSelected true; its IsChecked
        // mirrors the source the device reported, and the HDMI entry, when present, follows it.
        InputSourceModels =
        [
            new()
            {
                Index = insideSource.SourceNum,
                SourceName = ResourceDictionaryManager.GetResource("Control_InputSourceInside"),
                IsInside = insideSource.IsInternalSource,
                ResolutionInfo = InSideResolutionStr,
                IsChecked = _inputSourceV1 == InputSourceV1.Source_Inside,
                IsSelected = true,
                IsLinked = true,
                VideoSourceInfo = insideSource,
                SorResolutionsList = insideSource.SupportResolutions.Select(x =>
                {
                    var sor = new SorResolutions
                    {
                        ResolutionStr = $"{x.Width}x{x.Height}",
                        Width = x.Width,
                        Height = x.Height,
                        RefreshRates = x.Fps?.ToList() ?? [],
                    };
                    return sor;
                }).ToList()
            }
        ];

        if (outSource != null)
        {
            InputSourceModels.Add(new InputSourceModel()
            {
                Index = outSource.SourceNum,
                SourceName = outSource.Name,
                ResolutionInfo = HDMIResolutionStr,
                IsChecked = _inputSourceV1 == InputSourceV1.Source_Hdmi,
                IsSelected = false,
                IsLinked = true,
                VideoSourceInfo = outSource,
                CustomWidth = outSource.Width,
                CustomHeight = outSource.Height,
                CustomRate = outSource.Rate,
                SorResolutionsList = outSource.SupportResolutions.Select(x =>
                {
                    var sor = new SorResolutions
                    {
                        ResolutionStr = $"{x.Width}x{x.Height}",
                        Width = x.Width,
                        Height = x.Height,
                        RefreshRates = x.Fps?.ToList() ?? [],
                    };
                    return sor;
                }).ToList()
            });
        }

        // The checked model becomes SelectSourceModel, which also clears the internal entry's
        // initial IsSelected when another source is checked and sets placeholders and the scale
        // tip.
        var selectModel = InputSourceModels.FirstOrDefault(X => X.IsChecked);
        if (selectModel != null)
        {
            SelectSourceChanged(selectModel);
        }

        ErrorUCViewMode?.SetSuccess();
        // With HaveSourceConfig the config load takes over and GetInsideResolutionListV1 enables
        // the controls when it finishes; otherwise they are enabled here.
        if (HaveSourceConfig)
        {
            GetInputSourceConfig();
            return;
        }
        ControlEnable = true;
    }

    /// <summary>
    /// Rebuilds the V2 source list from the device's full report and selects the source the device
    /// says is current.
    /// </summary>
    private void InitalizeInputSourceModelsV2(AllVideoSourceInfo allVideoSourceInfo)
    {
        // An empty report keeps the previous InputSourceModels and only notifies SourceChanged.
        if (allVideoSourceInfo == null || allVideoSourceInfo.VideoSourceList.Count == 0)
        {
            NLogHelper.LogInfo("InitalizeInputSourceModelsV2 获取源列表为空");
            SourceChanged?.Invoke();
            return;
        }
        // A new empty collection is assigned first and filled in place, so bound views see each
        // source as it is added.
        InputSourceModels = [];
        for (int i = 0; i < allVideoSourceInfo.VideoSourceList?.Count; i++)
        {
            var item = allVideoSourceInfo.VideoSourceList[i];
            // A child source (ParentId 0 or above) that reports a size but no presets gets one
            // synthesized preset from its current values. Example: 1280x720 at 59.94 becomes a
            // 1280x720 preset with rates [60].
            if (item.ParentId >= 0 && item.Height > 0 && item.Width > 0 && item.SupportResolutions.Count == 0)
            {
                item.SupportResolutions.Add(new Resolutions
                {
                    Fps = [(int)Math.Round(item.Rate)],
                    Height = item.Height,
                    Width = item.Width,
                });
            }
            InputSourceModel sourceModel = new()
            {
                IsSupportCustomResolution = item.SupportCustomResolution,
                SorResolutionsList = [],
            };

            for (int j = 0; j < item.SupportResolutions?.Count; j++)
            {
                var info = GetSupportResolutions(item.SupportResolutions[j]);
                sourceModel.SorResolutionsList.Add(info);
            }

            if (item.IsInternalSource)
            {
                sourceModel.IsInside = true;
                sourceModel.SourceName = ResourceDictionaryManager.GetResource("Control_InputSourceInside");
            }
            else
            {
                sourceModel.SourceName = item.Name;
            }

            sourceModel.VideoSourceInfo = item;
            sourceModel.IsLinked = item.LinkStatus;
            // Unlinked sources are disabled and get no resolution text.
            sourceModel.IsEnabled = sourceModel.IsLinked;
            sourceModel.Index = item.SourceNum;
            if (item.LinkStatus)
                sourceModel.ResolutionInfo = $"{item.Width}x{item.Height}@{item.Rate}Hz";
            sourceModel.CustomRate = item.Rate;
            sourceModel.CustomWidth = item.Width;
            sourceModel.CustomHeight = item.Height;
            // The source whose SourceNum equals CurrentSource is checked and selected; if none
            // matches, no model is checked, UpdateResolutionList receives null and the resolution
            // list stays empty.
            if (item.SourceNum == allVideoSourceInfo.CurrentSource)
            {
                sourceModel.IsChecked = true;
                sourceModel.IsSelected = true;
                NLogHelper.LogInfo($"[InputSourceBase][InitV2] currentSource={allVideoSourceInfo.CurrentSource} -> set IsSelected=true on sourceNum={item.SourceNum}, index={sourceModel.Index}, name={sourceModel.SourceName}");
                SelectSourceChanged(sourceModel);
            }
            else
            {
                sourceModel.IsChecked = false;
                sourceModel.IsSelected = false;
            }
            InputSourceModels.Add(sourceModel);
        }
        UpdateResolutionList(InputSourceModels.FirstOrDefault(x => x.IsChecked));
        string selected = "";
        foreach (var src in InputSourceModels)
        {
            if (src.IsSelected)
            {
                if (selected.Length > 0) selected += ",";
                selected += src.Index.ToString();
            }
        }
        selected = string.IsNullOrWhiteSpace(selected) ? "<none>" : selected;
        NLogHelper.LogInfo($"[InputSourceBase][InitV2] after init selectedIndex={selected}, currentSource={allVideoSourceInfo.CurrentSource}");

    }

    /// <summary>
    /// Copies one device resolution into a SorResolutions with "WxH" text; a null Fps array leaves
    /// RefreshRates empty.
    /// </summary>
    private SorResolutions GetSupportResolutions(Resolutions item)
    {
        var sorResolutions = new SorResolutions();
        sorResolutions.Width = item.Width;
        sorResolutions.Height = item.Height;
        sorResolutions.ResolutionStr = $"{sorResolutions.Width}x{sorResolutions.Height}";
        sorResolutions.RefreshRates = new List<int>();
        for (int m = 0; m < item.Fps?.Length; m++)
        {
            sorResolutions.RefreshRates.Add(item.Fps[m]);
        }

        return sorResolutions;
    }

    /// <summary>
    /// 更新分辨率列表
    /// </summary>
    /// <param name="inputSourceModel">输入源模型</param>
    private void UpdateResolutionList(InputSourceModel? inputSourceModel)
    {
        // The list and the custom entry are reset first, so a null model leaves both empty.
        InResolutionsList = [];
        this.CustomResolution = null;
        if (inputSourceModel == null)
        {
            return;
        }
        if (inputSourceModel.SorResolutionsList != null && inputSourceModel.SorResolutionsList.Count > 0)
        {
            // The custom entry is offered only for sources that support custom resolution.
            if (inputSourceModel.IsSupportCustomResolution)
            {
                this.CustomResolution = Customerstr;
            }
            //sort
            inputSourceModel.SorResolutionsList.Sort((a, b) =>
            {
                // Sorts the model's own list in place by width, then height. Example: 3840x2160,
                // 1280x720, 1920x1080 becomes 1280x720, 1920x1080, 3840x2160.
                var result = a.Width.CompareTo(b.Width);
                if (result == 0)
                {
                    return a.Height.CompareTo(b.Height);
                }
                return result;
            });
            var scaleBoundaryHdmiInfo = inputSourceModel.VideoSourceInfo?.HdmiInfo;
            bool hasValidScaleBoundary = ScaleBoundaryHelper.HasValidScaleBoundary(scaleBoundaryHdmiInfo);
            for (int i = 0; i < inputSourceModel.SorResolutionsList.Count; i++)
            {
                string resStr = inputSourceModel.SorResolutionsList[i].ResolutionStr!;
                // With zoom on and a valid scale boundary, presets outside the boundary are left
                // out of the visible list but stay in SorResolutionsList.
                if (ZoomState && hasValidScaleBoundary)
                {
                    int cfgW = inputSourceModel.SorResolutionsList[i].Width;
                    int cfgH = inputSourceModel.SorResolutionsList[i].Height;
                    if (!ScaleBoundaryHelper.IsWithinScaleBoundary(cfgW, cfgH, scaleBoundaryHdmiInfo))
                    {
                        NLogHelper.LogDebug("[ScaleBoundary] UpdateResolutionList: 筛选掉超出缩放范围的分辨率 " + resStr);
                        continue;
                    }
                }
                InResolutionsList.Add(resStr);
            }
        }
        else if (inputSourceModel.SorResolutionsList is { Count: 0 } && inputSourceModel.IsSupportCustomResolution)
        {
            // A source with an empty preset list that supports custom resolution still gets the
            // custom entry.
            this.CustomResolution = Customerstr;
        }

        //预设分辨率不支持自定义分辨率时，手动输入
        if (!inputSourceModel.IsSupportCustomResolution && InResolutionsList.Count == 0)
        {
            // With neither visible presets nor custom support, a source with a known size shows
            // that size as its only entry and selects it; otherwise the preset list is hidden and
            // the size goes into the custom fields.
            if (inputSourceModel.CustomWidth > 0 && inputSourceModel.CustomHeight > 0)
            {
                ResolutionVis = Visibility.Visible;
                InResolutionsList.Add($"{inputSourceModel.CustomWidth}x{inputSourceModel.CustomHeight}");
                SelectResolution = InResolutionsList.FirstOrDefault() ?? "---";
            }
            else
            {
                ResolutionVis = Visibility.Collapsed;
                CustomerWidth = inputSourceModel.CustomWidth;
                CustomerHeight = inputSourceModel.CustomHeight;
            }
        }
        // 有父节点但没有预设分辨率的源，分辨率不可选
        if (inputSourceModel.VideoSourceInfo?.ParentId >= 0) 
        {
            // Child sources without presets lock resolution and rate, select the first entry or
            // "---", and return before the current resolution is matched.
            if ((inputSourceModel.SorResolutionsList?.Count ?? 0) < 1)
            {
                ResolutionVis = Visibility.Visible;
                CustomResolutionVis = Visibility.Collapsed;
                IsRecommendResolutionEnable = false;
                IsFreshRateEnable = false;
                SelectResolution = InResolutionsList.FirstOrDefault() ?? "---";
                return;
            }
        }
        
        // All other paths re-enable both selectors and select the device's current setting.
        IsRecommendResolutionEnable = true;
        IsFreshRateEnable = true;
        UpdateCurrentSourceSelectResolution(inputSourceModel);
    }

    /// <summary>
    /// Chooses the entry for the source's current setting: a preset only when its exact "WxH" is in
    /// SorResolutionsList, that preset lists the current rate, and a visible entry contains the
    /// same text; in every other case the custom entry.
    /// </summary>
    private void UpdateCurrentSourceSelectResolution(InputSourceModel inputSourceModel)
    {
        if (inputSourceModel == null)
        {
            return;
        }

        var sourceWidth = inputSourceModel.VideoSourceInfo.GetSettingWidth();
        var sourceHeight = inputSourceModel.VideoSourceInfo.GetSettingHeight();
        var sourceRate = (int)inputSourceModel.VideoSourceInfo.GetSettingRate();
        var sor = inputSourceModel.SorResolutionsList.FirstOrDefault(x => x.ResolutionStr == $"{sourceWidth}x{sourceHeight}");
        var resolutionEnabled = sor?.RefreshRates.Contains(sourceRate) ?? false;
        // The match is made against the visible list, so a preset filtered out by the scale
        // boundary falls back to custom.
        var resolution = _inResolutionsList.FirstOrDefault(x => x.Contains($"{sourceWidth}x{sourceHeight}"));

        if (resolution == null || !resolutionEnabled)
        {
            SelectResolution = Customerstr;
        }
        else
        {
            SelectResolution = resolution;
            // Example: setting 1920x1080 at 60 with preset rates [30, 60]; SelectResolution's
            // setter fills ["30Hz", "60Hz"] and picks "30Hz", then this line replaces it with
            // "60Hz".
            FrameRateStr = InRefreshRateList.FirstOrDefault(x => x.Contains($"{sourceRate}")) ?? $"{sourceRate}Hz";
        }

        // Raised explicitly so the view re-reads the selection even when the setter stored an
        // unchanged value.
        this.RaisePropertyChanged(nameof(SelectResolution));
        // Fills the custom width and height and takes the snapshot that ApplyEnable compares
        // against.
        UpdateCustomerWH(SelectResolution, inputSourceModel.VideoSourceInfo.GetSettingWidth(), inputSourceModel.VideoSourceInfo.GetSettingHeight());
    }

    /// <summary>
    /// Full reload with the working state shown.
    /// </summary>
    private void RetryCommand()
    {
        GetInputSourceMode(true);
    }

    /// <summary>
    /// V1 resends the whole HDMI config with the current source, while V2 sends only the mode.
    /// </summary>
    private void SetInputSourceMode()
    {
        if(Version == InputSourceVersion.V1)
        {
            SetInputSourceModeV1((int)InputSourceTypeV1);
            return;
        }
        SetInputSourceModeV2();
    }

    /// <summary>
    /// 设置内部源信息
    /// </summary>
    private void SetInsideResolutionInfo()
    {
        // A custom or empty selection first tries to map the custom values onto a preset of the
        // internal source, using the whole-number part of the frame rate text. Example: custom
        // 1920 by 1080 with "60Hz" takes the preset path when FindMatchingPresetResolutionStr
        // returns an entry for it.
        if (_selectResolution == Customerstr || _selectResolution == null)
        {
            if (_selectSourceModel is
                {
                    IsInside: true,
                    SorResolutionsList: { Count: > 0 }
                } &&
                int.TryParse(
                    _frameRateStr?.Replace("Hz", "", StringComparison.OrdinalIgnoreCase).Trim(),
                    out var refreshHz))
            {
                string? presetResolution = InsideSourcePresetResolutionMatch.FindMatchingPresetResolutionStr(
                    _selectSourceModel.SorResolutionsList,
                    CustomerWidth,
                    CustomerHeight,
                    refreshHz);
                if (!string.IsNullOrWhiteSpace(presetResolution))
                {
                    NLogHelper.LogInfo(
                        $"[InputSourceBase][SetInsideResolutionInfo] custom values match preset list -> preset path: {presetResolution} @ {refreshHz}Hz");
                    ApplyInsideResolutionWhenPresetSelected(presetResolution);
                    return;
                }
            }

            // No preset match, no presets, or a rate that is not a whole number all lead to the
            // custom path.
            SetCustomize();
            return;
        }

        // A preset selection is applied directly.
        ApplyInsideResolutionWhenPresetSelected();
    }

    /// <summary>
    /// 内部源「应用/发送」预设分辨率：需重启时走 SetCustomize，否则走 SetRecommended；<paramref name="presetResolution"/> 为空时使用 <see cref="SelectResolution"/>。
    /// </summary>
    private void ApplyInsideResolutionWhenPresetSelected(string? presetResolution = null)
    {
        // A missing or blank argument falls back to the current selection.
        string resolution = string.IsNullOrWhiteSpace(presetResolution) ? _selectResolution! : presetResolution;
        if (_recommendCustomResolutionReboot)
        {
            // Example: "1920x1080p" splits on 'x' into "1920" and "1080p", and the part before 'p'
            // gives 1080; the parsed size goes into the custom fields so SetCustomize sends it.
            if (!int.TryParse(resolution.Split('x')[0], out int width) ||
                !int.TryParse(resolution.Split('x')[1].Split('p')[0], out int height))
            {
                NLogHelper.LogInfo($"SetRecommended set failed {resolution}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
                return;
            }
            CustomerWidth = width;
            CustomerHeight = height;
            SetCustomize();
            return;
        }

        // The backing field is swapped rather than the property, so the setter's list rebuild and
        // ApplyEnable update do not run; SetRecommended reads the field while building its
        // request, and the finally puts the user's selection back.
        var select = _selectResolution;
        _selectResolution = resolution;
        try
        {
            SetRecommended();
        }
        finally
        {
            _selectResolution = select;
        }
    }

    /// <summary>
    /// Sends a preset as "&lt;width&gt;x&lt;height&gt;p-&lt;rate&gt;". Example: "1920x1080" with
    /// "60Hz" becomes "1920x1080p-60"; a "p" or "-" already in the selection is not added again.
    /// </summary>
    private void SetRecommended()
    {
        string info = _selectResolution!;
        // A selection without 'x', such as "---", returns without sending anything.
        if (!_selectResolution!.Contains("x"))
        {
            return;
        }

        if (!int.TryParse(_selectResolution!.Split('x')[0], out int width))
        {
            NLogHelper.LogInfo($"SetRecommended set failed {_selectResolution}");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            return;
        }
        if (!int.TryParse(_selectResolution!.Split('x')[1].Split('p')[0], out int height))
        {
            NLogHelper.LogInfo($"SetRecommended set failed {_selectResolution}");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            return;
        }
        // The rate is parsed as a double for the local model update, while the request text uses
        // the frame rate string with "Hz" removed.
        if (!double.TryParse(_frameRateStr!.Replace("Hz", ""), out double frameRate))
        {
            NLogHelper.LogInfo($"SetRecommended set failed  rate {_selectResolution}");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            return;
        }

        if (!_selectResolution.Contains("p"))
        {
            info += "p";
        }

        if (!_selectResolution.Contains("-"))
        {
            info += "-";
        }
        info += _frameRateStr.Replace("Hz", "");

        var resolution = new ResulutionData(info);
        VideoSourceService.Instance.SetResolution(resolution, result =>
        {
            bool success = result != null && result.IsSuccess;
            string reason = result?.OriginalMessage ?? string.Empty;
            this.TrackInputSourceConfigApply(success, reason);
            // On success the selected model takes the new values, a new snapshot is taken and the
            // dialog closes asking for a reload; on failure Apply is enabled again.
            if (success)
            {
                NLogHelper.LogDebug("[ScreenResolution] SetRecommended set successful");
                UpdateCurrentSourceDataOnSetAfter(width, height, frameRate);
                UpdateOldSourceConfig();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                CloseSettingDialog(true);
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
                ApplyBtnEnable = true;
            }

            // Tracking runs after both outcomes, with the virtual or physical terminal type chosen
            // from the device type.
            TrackingPointManager.Instance.TryTrackTerminalControl(
                TerminalControlOperationType.ScreenResolution,
                () => TrackingPointBuilder.BuildScreenResolutionProperties(
                    pageName: ControlPageName.DeviceControl,
                    terminalType: _deviceModel?.DeviceModel?.DeviceType == DeviceType.VirtualDevice
                        ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer)
                        : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer),
                    sn: _deviceModel?.DeviceModel?.Sn ?? string.Empty,
                    width: width,
                    height: height,
                    success: success,
                    reason: reason,
                    modelId: _deviceModel?.DeviceModel?.ModelId.ToString() ?? string.Empty));
        });
    }

    /// <summary>
    /// Writes an applied resolution into a model, the selected one by default, so its list text
    /// reflects the change before any reload. Example: 1920, 1080 and 60 give ResolutionInfo
    /// "1920x1080@60Hz".
    /// </summary>
    private void UpdateCurrentSourceDataOnSetAfter(int width, int height, double frameRate, InputSourceModel? inputSourceModel = null)
    {
        if (inputSourceModel == null)
        {
            inputSourceModel = SelectSourceModel;
        }
        if (inputSourceModel?.VideoSourceInfo != null)
        {
            inputSourceModel.VideoSourceInfo.Width = width;
            inputSourceModel.VideoSourceInfo.Height = height;
            inputSourceModel.VideoSourceInfo.Rate = frameRate;
            inputSourceModel.CustomWidth = width;
            inputSourceModel.CustomHeight = height;
            inputSourceModel.CustomRate = frameRate;
            inputSourceModel.ResolutionInfo = $"{width}x{height}@{frameRate}Hz";
        }
    }

    private void SetCustomize()
    {
        // Devices that recommend custom resolutions are asked first; the rest go straight to the
        // reboot confirmation, whose confirm button calls SetCustomizeBase(true).
        if (_recommendCustomResolution)
        {
            SetCustomizeBase();
            return;
        }
        SetCustomizeReboot();
    }

    /// <summary>
    /// Sends the custom width, height and rate to the device. With immediatelySetUp false, this
    /// only asks the device which resolution it would actually use, and then routes to a
    /// confirmation dialog. With true, it commits the change, and the device may reboot. The rate
    /// is parsed as a whole number after removing "Hz", so a frame rate of "---" or a fractional
    /// value shows a failure message before any request is sent.
    /// </summary>
    public void SetCustomizeBase(bool immediatelySetUp = false)
    {
        if (!int.TryParse(_frameRateStr?.Replace("Hz", ""), out int rate))
        {
            NLogHelper.LogInfo($"SetCustomize set failed rate {_frameRateStr}");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            ApplyBtnEnable = true;
            return;
        }
        // Width and height come from the custom fields, which
        // ApplyInsideResolutionWhenPresetSelected may have filled from a preset.
        var resolution = new RecCustomResolution()
        {
            ImmediatelySetUp = immediatelySetUp,
            Width = CustomerWidth,
            Height = CustomerHeight,
            Rate = rate,
        };
        VideoSourceService.Instance.SetRecCustomResolution(resolution, result =>
        {
            bool success = false;
            string reason = string.Empty;
            // A successful result with null data falls through to the generic failure branch.
            if (result != null && result.IsSuccess)
            {
                var data = result.Data!;
                if (data != null)
                {
                    if (immediatelySetUp)
                    {
                        success = true;
                        this.TrackInputSourceConfigApply(true, "");
                        NLogHelper.LogDebug("[ScreenResolution] SetCustomize set successful");
                        UpdateOldSourceConfig();
                        UpdateCurrentSourceDataOnSetAfter(CustomerWidth, CustomerHeight, resolution.Rate);
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                        CloseSettingDialog(true);
                        ApplyBtnEnable = true;
                        // After a committed change, the device is flagged as rebooting, since the
                        // new input resolution restarts it. Virtual devices also get a simulated
                        // offline and online cycle.
                        var deviceSn = _deviceModel.DeviceModel.Sn;
                        DeviceManager.Instance.UpdateDeviceAction(deviceSn, DeviceAction.Reboot);
                        if (_deviceModel.DeviceModel.DeviceType == DeviceType.VirtualDevice)
                        {
                            SimulateVirtualDeviceRebootRecovery(deviceSn);
                        }
                    }
                    else
                    {
                        // Query phase: when the device proposes a different size or rate, the user
                        // is asked to accept it, for example "1360x768p-60" for a request of
                        // 1366x768 at 60; the reboot wording is used unless a visible entry
                        // contains that text. An unchanged proposal goes to the reboot
                        // confirmation with "WxH@RHz" text.
                        if (data.Width != resolution.Width || data.Height != resolution.Height || data.Rate != resolution.Rate)
                        {
                            var existSupport = InResolutionsList.FirstOrDefault(x => x.Contains($"{data.Width}x{data.Height}p-{data.Rate}"));
                            if (existSupport != null)
                            {
                                SetCustomizeSec($"{data.Width}x{data.Height}p-{data.Rate}");
                            }
                            else
                            {
                                SetCustomizeSec($"{data.Width}x{data.Height}p-{data.Rate}", isReboot: true);
                            }
                        }
                        else
                        {
                            SetCustomizeReboot($"{data.Width}x{data.Height}@{data.Rate}Hz");
                        }
                        return;
                    }
                }
            }
            // Result codes 66 and 38 get the ScreenConfigOverLoad3 message and a fixed reason, and
            // any other failure records the device's original message; Apply is enabled again in
            // both cases.
            if (!success)
            {
                if (result != null && (result.Code == 66 || result.Code == 38))
                {
                    success = false;
                    reason = "分辨率超带载";
                    NLogHelper.LogDebug($"[ScreenResolution] SetCustomize set failed resolution over {resolution}");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad3"), ResultType.Failure);
                    ApplyBtnEnable = true;
                }
                else
                {
                    success = false;
                    reason = result?.OriginalMessage ?? string.Empty;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
                    ApplyBtnEnable = true;
                }
            }

            // Only the committing call is tracked here; the query phase records nothing.
            if (immediatelySetUp)
            {
                TrackingPointManager.Instance.TryTrackTerminalControl(
                    TerminalControlOperationType.ScreenResolution,
                    () => TrackingPointBuilder.BuildScreenResolutionProperties(
                        pageName: ControlPageName.DeviceControl,
                        terminalType: _deviceModel?.DeviceModel?.DeviceType == DeviceType.VirtualDevice
                            ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer)
                            : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer),
                        sn: _deviceModel?.DeviceModel?.Sn ?? string.Empty,
                        width: CustomerWidth,
                        height: CustomerHeight,
                        success: success,
                        reason: reason,
                        modelId: _deviceModel?.DeviceModel?.ModelId.ToString() ?? string.Empty));
            }
        });
    }

    /// <summary>
    /// 分辨率设置确认回调，
    /// 若needReload为true，则关闭窗口后会触发重新获取输入源数据，刷新UI
    /// </summary>
    /// <param name="needReload"></param>
    private void CloseSettingDialog(bool needReload)
    {
        NLogHelper.LogInfo($"[InputSourceBase][CloseSettingDialog] needReload={needReload}, hasCloseDialogAction={CloseDialogAction != null}, IsNeedReload(before)={IsNeedReload}, currentSelectSourceIndex={SelectSourceModel?.Index}, currentSelectResolution={SelectResolution}");
        // IsNeedReload is set before the close action runs so the owner can read it while closing,
        // and the action is cleared afterwards so a second call closes nothing.
        IsNeedReload = needReload;
        CloseDialogAction?.Invoke();
        CloseDialogAction = null;
    }

    /// <summary>
    /// Asks the user to confirm the resolution the device proposed. Only confirming sends the
    /// committing request, and cancel re-enables the Apply button.
    /// </summary>
    private void SetCustomizeSec(string strInfo, bool isReboot = false)
    {
        // The proposed resolution text is formatted into the chosen tip, which differs when the
        // change needs a reboot.
        var tip = isReboot ? ResourceDictionaryManager.GetResource("Control_ResolutionRebootTip") : ResourceDictionaryManager.GetResource("Control_ResouceTip");
        WindowManagement.ShowDialogWindow(Common.Enum.DialogType.Error, Visibility.Visible,
            ResourceDictionaryManager.GetResource("DialogTitle_Notice"),
            string.Format(tip, strInfo),
            SendCustom,
            () =>
            {
                ApplyBtnEnable = true;
            });
    }

    private void SetCustomizeReboot(string? resolutionText = null)
    {
        // SetCustomizeBase passes the device's proposal; other callers show the pending preset
        // selection or the custom fields.
        var displayResolution = resolutionText ?? GetPendingInsideResolutionDisplayText();
        ShowResolutionRebootConfirmDialog(displayResolution, SendCustom);
    }

    // 分辨率变更需重启时的确认弹窗
    private void ShowResolutionRebootConfirmDialog(string resolutionText, Action confirmCallback)
    {
        // 用换行 + 强可读参数：先「即将调整为：…」再「设备将重启…」
        var hotTip = GetResolutionChangeTipText(resolutionText) + Environment.NewLine + ResourceDictionaryManager.GetResource("Control_RebootTip");
        // Cancel re-enables Apply, which ApplySendCommand disabled.
        WindowManagement.ShowDialogWindow(Common.Enum.DialogType.Error, Visibility.Visible,
            ResourceDictionaryManager.GetResource("DialogTitle_Notice"),
            hotTip,
            confirmCallback,
            () =>
            {
                ApplyBtnEnable = true;
            });
    }

    /// <summary>
    /// Builds the first line of the reboot prompt. Example: a template "Change to {0}" with
    /// "1920x1080@60Hz" gives "Change to 1920*1080@60Hz".
    /// </summary>
    private static string GetResolutionChangeTipText(string resolutionText)
    {
        var tipTemplate = ResourceDictionaryManager.GetResource("Control_ResolutionChangeTip");
        var formattedResolution = FormatResolutionDisplayText(resolutionText);
        // A missing template yields only the formatted resolution.
        if (string.IsNullOrWhiteSpace(tipTemplate))
        {
            return formattedResolution;
        }

        if (tipTemplate.Contains("{0}", StringComparison.Ordinal))
        {
            try
            {
                return string.Format(tipTemplate, formattedResolution);
            }
            catch (FormatException ex)
            {
                // A template whose placeholders do not fit the single argument throws
                // FormatException and falls through to appending.
                NLogHelper.LogInfo(Base.Log.LogModuleType.MonitorControl, "Control_ResolutionChangeTip format failed, fallback to append resolution. " + ex.Message);
            }
        }
        else
        {
            NLogHelper.LogInfo(Base.Log.LogModuleType.MonitorControl, "Control_ResolutionChangeTip missing {0} placeholder, fallback to append resolution.");
        }

        // Fallback: the resolution is appended after one space.
        if (!string.IsNullOrWhiteSpace(formattedResolution))
        {
            return tipTemplate.TrimEnd() + " " + formattedResolution;
        }

        return tipTemplate;
    }

    private string GetPendingInsideResolutionDisplayText()
    {
        // The frame rate defaults to "60Hz" when empty and gains an "Hz" suffix when it has none.
        var frameRate = string.IsNullOrWhiteSpace(_frameRateStr)
            ? "60Hz"
            : _frameRateStr.Contains("Hz", StringComparison.OrdinalIgnoreCase)
                ? _frameRateStr
                : _frameRateStr + "Hz";

        // A real preset selection is shown as its part before 'p' plus the rate. Example:
        // "1920x1080p" with "60Hz" shows "1920*1080@60Hz"; otherwise the custom fields are used.
        if (_selectResolution != null && _selectResolution != Customerstr && _selectResolution != "---" && _selectResolution.Contains('x', StringComparison.Ordinal))
        {
            var resolution = _selectResolution.Split('p')[0];
            return FormatResolutionDisplayText(resolution + "@" + frameRate);
        }

        return FormatResolutionDisplayText(CustomerWidth, CustomerHeight, frameRate);
    }

    private static string FormatResolutionDisplayText(int width, int height, string? frameRateStr)
    {
        // A rate that is not a whole number, such as "59.94Hz" or "---", is shown as 60.
        int refreshHz = int.TryParse(
            frameRateStr?.Replace("Hz", "", StringComparison.OrdinalIgnoreCase).Trim(),
            out var hz)
            ? hz
            : 60;
        return FormatResolutionDisplayText(width, height, refreshHz);
    }

    private static string FormatResolutionDisplayText(int width, int height, int frameRateHz) =>
        $"{width}*{height}@{frameRateHz}Hz";

    private static string FormatResolutionDisplayText(string? resolutionText)
    {
        if (string.IsNullOrWhiteSpace(resolutionText))
        {
            return string.Empty;
        }

        // Normalizes device and display forms to "W*H@RHz". Example: "1920x1080p-60" becomes
        // "1920*1080@60Hz" and "1920x1080@60" gains "Hz"; a "p-" at position 0 is not treated as a
        // separator.
        var viewer = resolutionText.Trim().Replace('x', '*').Replace('X', '*');
        var rateSeparatorIndex = viewer.IndexOf("p-", StringComparison.Ordinal);
        if (rateSeparatorIndex > 0)
        {
            var resolutionPart = viewer[..rateSeparatorIndex];
            var ratePart = viewer[(rateSeparatorIndex + 2)..].Trim();
            if (ratePart.EndsWith("Hz", StringComparison.OrdinalIgnoreCase))
            {
                ratePart = ratePart[..^2];
            }

            return resolutionPart + "@" + ratePart + "Hz";
        }

        if (viewer.Contains('@', StringComparison.Ordinal) && !viewer.EndsWith("Hz", StringComparison.OrdinalIgnoreCase))
        {
            viewer += "Hz";
        }

        return viewer;
    }

    /// <summary>
    /// Confirm callback of the dialogs; commits the custom resolution.
    /// </summary>
    private void SendCustom()
    {
        SetCustomizeBase(true);
    }

    /// <summary>
    /// Fire-and-forget: marks the virtual device offline after 3 seconds and back online 2 seconds
    /// later.
    /// </summary>
    private static void SimulateVirtualDeviceRebootRecovery(string deviceSn)
    {
        TaskAsyncHelper.RunAsync(async () =>
        {
            await Task.Delay(3000);
            DeviceManager.Instance.UpdateDeviceStatusInfo(deviceSn,
                new DeviceUpdateModel(DeviceStatus.Offline));
            await Task.Delay(2000);
            DeviceManager.Instance.UpdateDeviceStatusInfo(deviceSn,
                new DeviceUpdateModel(DeviceStatus.OnlineLogged));
        });
    }

    /// <summary>
    /// Turns the EDID set callback into a Task&lt;bool&gt; so SetHDMIResolutionInfo can await it;
    /// the task is completed with the outcome before the tracking call.
    /// </summary>
    private Task<bool> SetOutResolutionInfo(EDIDConfig resolution)
    {
        TaskCompletionSource<bool> completionSource = new ();
        VideoSourceService.Instance.SetEDIDConfig(resolution, result =>
        {
            bool success = false;
            string reason = string.Empty;
            if (result != null && result.IsSuccess)
            {
                NLogHelper.LogDebug("[ScreenResolution] SetOutResolutionInfo set successful");
                success = true;
                reason = result.OriginalMessage ?? string.Empty;
                completionSource.SetResult(true);
            }
            else
            {
                completionSource.SetResult(false);
                success = false;
                reason = result?.OriginalMessage ?? string.Empty;
            }

            TrackingPointManager.Instance.TryTrackTerminalControl(
                TerminalControlOperationType.ScreenResolution,
                () => TrackingPointBuilder.BuildScreenResolutionProperties(
                    pageName: ControlPageName.DeviceControl,
                    terminalType: _deviceModel?.DeviceModel?.DeviceType == DeviceType.VirtualDevice
                        ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer)
                        : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer),
                    sn: _deviceModel?.DeviceModel?.Sn ?? string.Empty,
                    width: resolution.EDIDWidth,
                    height: resolution.EDIDHeight,
                    success: success,
                    reason: reason,
                    modelId: _deviceModel?.DeviceModel?.ModelId.ToString() ?? string.Empty));
        });

        return completionSource.Task;
    }

    private void SetZoomInfo()
    {
        // Zoom on is sent as 0 and off as -1, the same encoding ReadZoomInfo reads back.
        VideoSourceService.Instance.SetVideoZoom(_zoomState ? 0 : -1, result =>
        {
            if (result != null && result.IsSuccess)
            {
                NLogHelper.LogInfo("SetZoomInfo set successful");
                UpdateScaleBoundaryTipState();
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
        });
    }

    /// <summary>
    /// Records an input-source config apply result; the detail field is left empty.
    /// </summary>
    private void TrackInputSourceConfigApply(bool success, string reason = "")
    {
        MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.InputSourceConfig, _deviceModel?.DeviceModel, success, string.Empty, reason);
    }

    /// <summary>
    /// Acts only when the device recommends custom resolutions and has ResolutionNonList set;
    /// otherwise nothing is sent. After the user confirms, the device's output mode is set to
    /// OutSideSourceFirst.
    /// </summary>
    private void SetVideoSouthMode()
    {
        var hdmiCfg = _deviceModel.DeviceModel.SFConfig?.ConfigInfo?.Resolution;

        if (hdmiCfg != null && hdmiCfg.RecommendCustomResolution && hdmiCfg.ResolutionNonList)
        {
            WindowManagement.ShowDialogWindow(Common.Enum.DialogType.Error, Visibility.Visible,
                ResourceDictionaryManager.GetResource("DialogTitle_Notice"),
                string.Format(ResourceDictionaryManager.GetResource($"HDMISwitchWarningTips")),
                () =>
                {
                    NLogHelper.LogInfo($"{ _deviceModel.DeviceModel.Sn}:用户确认更改HDMI输出方式");

                    VideoSourceService.Instance.SetVideoSouthMode(VideoSouthModes.OutSideSourceFirst.GetHashCode(), resultData =>
                    {
                        bool success = resultData != null && resultData.IsSuccess;
                        TrackInputSourceConfigApply(success, resultData?.OriginalMessage ?? string.Empty);
                        if (success)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                            NLogHelper.LogInfo($"{ _deviceModel.DeviceModel.Sn}:HDMI Output model set successful");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"{ _deviceModel.DeviceModel.Sn}:HDMI输出方式设置失败");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
                        }
                    });
                },
                () =>
                {
                    NLogHelper.LogDebug($"{ _deviceModel.DeviceModel.Sn}:用户取消更改HDMI输出方式");
                });
        }

       
    }

    /// <summary>
    /// Fills the custom fields from a selection: custom or blank uses the given source size, and a
    /// preset is parsed from its text, "WxH" for V2 and "WxHp..." for V1. Example: V1 "1280x720p"
    /// gives 1280 and 720. Parse errors are logged and the snapshot is still taken.
    /// </summary>
    private void UpdateCustomerWH(string resolution, int sourceWidth, int sourceHeight)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(resolution) || resolution == Customerstr)
            {
                CustomerWidth = sourceWidth;
                CustomerHeight = sourceHeight;
            }
            else
            {
                isLoadingWH = true;
                CustomerWidth = int.Parse(resolution.Split('x')[0]);
                if (_version == InputSourceVersion.V2)
                {
                    CustomerHeight = int.Parse(resolution.Split('x')[1]);
                }
                else
                {
                    CustomerHeight = int.Parse(resolution.Split('x')[1].Split('p')[0]);
                }
                isLoadingWH = false;
            }

        }
        catch (Exception e)
        {
            NLogHelper.LogError(LogModuleType.MonitorControl, e.Message, e);
        }

        // The snapshot follows every fill, so later edits are compared against these values.
        UpdateOldSourceConfig();
    }

    private void OnResolutionListCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateResolutionDetailSectionVis();
    }

    private void UpdateResolutionDetailSectionVis()
    {
        // Example: ["---"] or an empty list collapses the section, and any entry such as
        // "1920x1080" shows it.
        bool hasValidResolution = _inResolutionsList.Any(IsValidResolutionOption);
        ResolutionDetailSectionVis = hasValidResolution ? Visibility.Visible : Visibility.Collapsed;
    }

    private static bool IsValidResolutionOption(string? resolutionOption)
    {
        if (string.IsNullOrWhiteSpace(resolutionOption))
        {
            return false;
        }

        // Surrounding spaces are trimmed; the pattern needs digits, an 'x' and digits at the
        // start, allows spaces around the 'x', and times out after 500 ms.
        var option = resolutionOption.Trim();
        if (option == "---")
        {
            return false;
        }

        // 例如：1920x1080 / 3840x2160 / 1920x1080p60
        return Regex.IsMatch(option, @"^\d+\s*x\s*\d+", RegexOptions.None, TimeSpan.FromMilliseconds(500));
    }

    /// <summary>
    /// Snapshots the five compared values and recomputes ApplyEnable against them.
    /// </summary>
    private void UpdateOldSourceConfig()
    {
        _oldInputSourceConfig = new OldInputSourceConfig(SelectResolution, FrameRateStr, CustomerWidth, CustomerHeight, ZoomState);
        ApplyEnable = _oldInputSourceConfig.IsConfigChanged(SelectResolution, FrameRateStr, CustomerWidth, CustomerHeight, ZoomState);
    }

    private void ReadZoomInfo()
    {
        // Zoom is read only when the checked source offers it; any value other than -1 means on.
        if (ZoomVisibility)
        {
            VideoSourceService.Instance.GetVideoZoom(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    var data = result.Data;
                    ZoomState = !(data == -1);
                    ErrorViewMode.SetSuccess();
                    ControlViewEnable = true;
                    UpdateScaleBoundaryTipState();
                    return;
                }
                ErrorViewMode.SetFail();
                ControlViewEnable = false;
            });
            return;
        }
        // When zoom is not offered the config panel succeeds at once and the stored zoom state is
        // cleared.
        ErrorViewMode.SetSuccess();
        ControlViewEnable = true;
        ZoomState = false;//如果输入源不支持缩放，把过去设置的值设置为false
    }

    private void UpdateScaleBoundaryTipState()
    {
        try
        {
            var enableScale = _deviceModel?.DeviceModel?.SFConfig?.ConfigInfo?.VideoSource?.VideoScale?.ScaleBoundary ?? false;
            var hdmiInfo = SelectSourceModel?.VideoSourceInfo?.HdmiInfo;
            bool hasValidScaleBoundary = ScaleBoundaryHelper.HasValidScaleBoundary(hdmiInfo);
            int curW = SelectSourceModel?.VideoSourceInfo != null ? SelectSourceModel.VideoSourceInfo.GetSettingWidth() : 0;
            int curH = SelectSourceModel?.VideoSourceInfo != null ? SelectSourceModel.VideoSourceInfo.GetSettingHeight() : 0;
            // The tip depends on the zoom state, whether HdmiInfo holds a valid boundary, and the
            // source's current setting size, 0 by 0 when no source is selected; exceptions are
            // logged rather than thrown.
            bool showTip = ScaleBoundaryHelper.ShouldShowScaleBoundaryTip(ZoomState, hasValidScaleBoundary, curW, curH, hdmiInfo);
            ScaleBoundaryTipVisibility = showTip;
            if (showTip)
            {
                ScaleBoundaryTipText = ScaleBoundaryHelper.GetScaleBoundaryTipText(hdmiInfo);
                NLogHelper.LogInfo($"[ScaleBoundary] UpdateScaleBoundaryTipState: 显示提示 Icon, 当前源分辨率({curW}x{curH})超出缩放范围");
            }
            else
            {
                ScaleBoundaryTipText = string.Empty;
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("[ScaleBoundary] UpdateScaleBoundaryTipState Exception: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// V1 config load: fetches the device's supported resolution strings, merges them into the
    /// internal source's presets, and selects an entry for the checked source.
    /// </summary>
    private void GetInsideResolutionListV1()
    {
        VideoSourceService.Instance.GetSupportedResolution(result =>
        {
            if (result != null && result.IsSuccess)
            {
                var data = result.Data;
                if (data != null)
                {
                    InResolutionsList.Clear();
                    // Ordinal string order, so "1280x720p-60" sorts before "1920x1080p-60" but
                    // "720x480p-60" sorts after "3840x2160p-30".
                    data.Sort((a,b)=>string.Compare(a,b,StringComparison.Ordinal));
                    var insideSource = InputSourceModels.FirstOrDefault(x => x.IsInside);
                    if (insideSource != null)
                    {
                        this.CustomResolution = null;
                        // Without custom-resolution support, the current internal resolution is
                        // added first, taken from ResolutionInfo up to the first 'p'. Example:
                        // "1920x1080p@60Hz" adds "1920x1080".
                        if (this._deviceModel.DeviceModel.SFConfig?.ConfigInfo.CustomResolution == true)
                        {
                            this.CustomResolution = Customerstr;
                        }
                        else
                        {
                            if (!InResolutionsList.Contains(insideSource.ResolutionInfo.Split('p')[0]))
                            {
                                InResolutionsList.Add(insideSource.ResolutionInfo.Split('p')[0]);
                            }
                        }

                        // Each entry is listed once by its part before 'p'.
                        foreach (var item in data)
                        {
                            if (!InResolutionsList.Contains(item.Split('p')[0]))
                            {
                                InResolutionsList.Add(item.Split('p')[0]);
                            }

                            var resolution = ConvertResolutionStr(item);
                            // Only entries with exactly three digit groups update presets.
                            // Example: "1920x1080p-60" and "1920x1080p-30" merge into one
                            // 1920x1080 preset, adding 60 and 30 to any rates it already had.
                            if (resolution.Count == 3)
                            {
                                var sor = insideSource.SorResolutionsList.FirstOrDefault(r => r.Width == int.Parse(resolution[0].Value) && r.Height == int.Parse(resolution[1].Value));
                                if (sor != null)
                                {
                                    if (!sor.RefreshRates.Exists(r => r == int.Parse(resolution[2].Value)))
                                    {
                                        sor.RefreshRates.Add(int.Parse(resolution[2].Value));
                                    }

                                }
                                else
                                {
                                    insideSource.SorResolutionsList.Add(new SorResolutions()
                                    {
                                        Width = int.Parse(resolution[0].Value),
                                        Height = int.Parse(resolution[1].Value),
                                        ResolutionStr = resolution[0].Value + "x"+ resolution[1].Value,
                                        RefreshRates = new List<int>() { int.Parse(resolution[2].Value) }
                                    });
                                }
                            }
                        }
                    }

                    // The checked source, or else the first, drives the selection; if nothing ends
                    // up selected, "1920x1080" is used.
                    var configSource = InputSourceModels.FirstOrDefault(X => X.IsChecked) ?? InputSourceModels.FirstOrDefault();
                    if (configSource != null)
                    {
                        UpdateResolutionListV1(configSource);
                    }
                    
                    if (SelectResolution == null)
                    {
                        SelectResolution = "1920x1080";
                    }
                    UpdateCustomerWH(SelectResolution, 0, 0);

                    ErrorViewMode?.SetSuccess();
                    ControlViewEnable = true;
                    ControlEnable = true;

                    return;
                }
            }

            // On failure only the config panel fails; source controls stay enabled.
            ErrorViewMode?.SetFail();
            ControlViewEnable = false;
            ControlEnable = true;
        });
    }

    /// <summary>
    /// Returns each run of digits in order of appearance.
    /// </summary>
    private static MatchCollection ConvertResolutionStr(string resolutionStr)
    {
        Regex reg = new (@"\d+", RegexOptions.None, TimeSpan.FromMilliseconds(500));
        return reg.Matches(resolutionStr);
    }

    /// <summary>
    /// When the source panel shows an error the whole panel reloads; otherwise only the config
    /// panel does.
    /// </summary>
    private void ErrorRetryCommand()
    {
        if (_errorUCViewMode?.ErrorVisible == Visibility.Visible)
        {
            RetryCommand();
            return;
        }
        GetInputSourceConfig();
    }

    /// <summary>
    /// 验证部分设备信息
    /// </summary>
    /// <returns></returns>
    private bool DeviceInfoVerify()
    {
        // True only when the device model, its config, ConfigInfo and VideoSource are all present.
        if (this._deviceModel != null && this._deviceModel.DeviceModel != null && this._deviceModel.DeviceModel.SFConfig != null)
        {
            if (this._deviceModel.DeviceModel.SFConfig.ConfigInfo != null && this._deviceModel.DeviceModel.SFConfig.ConfigInfo.VideoSource != null)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Command entry point; never forces a switch.
    /// </summary>
    public void SelectCommand(object obj)
    {
        SelectCommand(obj, false);
    }

    public void SelectCommand(object obj, bool forceChange = false)
    {
        // A click on the source already requested is ignored unless forceChange is set;
        // _checkedSourceModel is updated before the device answers.
        if (obj is InputSourceModel sourceModel && (!ReferenceEquals(sourceModel, _checkedSourceModel) || forceChange))
        {
            var index = sourceModel.Index;
            _checkedSourceModel = sourceModel;
            // V1 also stores the new source so later mode and zoom sends carry it.
            if (Version == InputSourceVersion.V1)
            {
                InputSourceTypeV1 = (InputSourceV1)index;
                SetInputSourceModeV1(index, result => CheckSelectCommandResult(sourceModel, result, forceChange));
                return;
            }
            SetInputSourceTypeV2(index, result => CheckSelectCommandResult(sourceModel, result, forceChange));
        }
    }

    private void CheckSelectCommandResult(InputSourceModel? inputSourceModel,bool res, bool forceChange = false)
    {
        // A forced switch unchecks every source first, and the clicked one is then checked only if
        // the device accepted the switch.
        if(forceChange)
        {
            foreach (var item in InputSourceModels)
            {
                item.IsChecked = false;
            }
        }
        if (inputSourceModel != null)
        {
            inputSourceModel.IsChecked = res;
        }

        // Zoom availability follows the newly checked source.
        SetInsideScaleState();
        PublishScreenSourceSwitchAfter(inputSourceModel, res);
    }

    private void PublishScreenSourceSwitchAfter(InputSourceModel? inputSourceModel, bool res)
    {
        if (!res || inputSourceModel == null)
        {
            return;
        }

        if (this._deviceModel?.DeviceModel == null)
        {
            return;
        }

        var correlationId = Guid.NewGuid().ToString();
        bool videoVersion2 = this._deviceModel.DeviceModel.SFConfig?.ConfigInfo?.VideoSource?.VideoVersion2 == true;
        NLogHelper.LogInfo(LogModuleType.MonitorControl,
            $"{this._deviceModel.DeviceModel.Sn} [SourceSwitch] after apply res={res} videoVersion2={videoVersion2} corr={correlationId} inputInside={inputSourceModel.IsInside} sourceName={inputSourceModel.SourceName}");
        // After a successful switch, V2 devices get no published message; V1 devices do, with an
        // empty name for the internal source.
        if (videoVersion2)
        {
            NLogHelper.LogDebug(
                LogModuleType.MonitorControl,
                this._deviceModel.DeviceModel.Sn + " [SourceSwitch] Skip MC publish because VideoVersion2==true corr=" + correlationId);
            return;
        }
        PublishScreenSourceSwitchMessage(inputSourceModel.IsInside, inputSourceModel.IsInside ? string.Empty : inputSourceModel.SourceName, correlationId, "VideoSourcePage");
    }

    private void PublishScreenSourceSwitchMessage(bool isInternalSource, string? sourceName, string correlationId, string origin)
    {
        if (this._deviceModel?.DeviceModel == null)
        {
            return;
        }

        var messageBody = new ScreenSourceSwitchMessage(this._deviceModel.DeviceModel.Sn, isInternalSource, sourceName, correlationId);
        // Published at DataBind dispatcher priority under the type DEVICE_SCREEN_SOURCE_SWITCHED.
        MessageCenter.Instance.Publish(this, new MessageEventArgs("DEVICE_SCREEN_SOURCE_SWITCHED", messageBody), DispatcherPriority.DataBind);
        NLogHelper.LogInfo(LogModuleType.MonitorControl, $"{this._deviceModel.DeviceModel.Sn} [SourceSwitch] Publish origin={origin} type=DEVICE_SCREEN_SOURCE_SWITCHED isInternal={messageBody.IsInternalSource} name={messageBody.Name} corr={messageBody.CorrelationId}");
    }

    private void InputModeSelectCommand(object obj)
    {
        SetInputSourceMode();
    }

    private void SelectConfigCommand(object obj)
    {
        // Changes only which source's settings are shown, not the device's active source; choosing
        // the source already shown does nothing.
        if(obj is InputSourceModel model && !ReferenceEquals(model, _selectSourceModel))
        {
            SelectSourceChanged(model);
            if (Version == InputSourceVersion.V1)
            {
                UpdateResolutionListV1(model);
            }
            else
            {
                model.IsSelected = true;
                UpdateResolutionList(model);
            }
            SetInsideScaleState();
        }
    }

    /// <summary>
    /// Same as SelectConfigCommand, but it reapplies even when the model is already shown.
    /// </summary>
    public void SelectSource(object obj)
    {
        if (obj is InputSourceModel model)
        {
            SelectSourceChanged(model);
            if (Version == InputSourceVersion.V1)
            {
                UpdateResolutionListV1(model);
            }
            else
            {
                model.IsSelected = true;
                UpdateResolutionList(model);
            }
            SetInsideScaleState();
        }
    }

    private void SetInsideScaleState()
    {
        var model = this.InputSourceModels?.FirstOrDefault(x => x.IsChecked);
        // Zoom is offered when no source is checked, the checked source is external, or the device
        // can scale the internal source. Example: with the internal source checked on a device
        // without FullScreen scaling, zoom is hidden.
        ZoomVisibility = model == null || !model.IsInside || _isSupportInputSourceScale;
    }

    /// <summary>
    /// 显示模块为V1时更新分辨率列表
    /// </summary>
    /// <param name="inputSourceModel"></param>
    private void UpdateResolutionListV1(InputSourceModel inputSourceModel)
    {
        // Internal source: a visible entry containing the current "WxH" is selected, or the custom
        // entry if none does.
        if (inputSourceModel.IsInside)
        {
            ResolutionVis = Visibility.Visible;
            var width = inputSourceModel.VideoSourceInfo.Width;
            var height = inputSourceModel.VideoSourceInfo.Height;
            var rate = inputSourceModel.VideoSourceInfo.Rate;
            string resolution = _inResolutionsList.FirstOrDefault(x => x.Contains($"{width}x{height}"));
            SelectResolution = resolution ?? Customerstr;
        }
        else
        {
            // External source: the preset list is hidden and its current size and rate fill the
            // custom fields. Example: CustomRate 60 gives the single rate "60Hz".
            ResolutionVis = Visibility.Collapsed;
            SelectResolution = Customerstr;
            CustomerWidth = inputSourceModel.CustomWidth;
            CustomerHeight = inputSourceModel.CustomHeight;
            InRefreshRateList = [$"{inputSourceModel.CustomRate}Hz"];
            if (InRefreshRateList.Count > 0)
            {
                FrameRateStr = InRefreshRateList[0];
            }
            FramStrVis = Visibility.Collapsed;
        }
        NLogHelper.LogInfo($"CustomerWidth={CustomerWidth},CustomerHeight={CustomerHeight}");
        // The snapshot is taken after the selection so Apply compares against the values shown.
        UpdateOldSourceConfig();
    }

    private void SelectSourceChanged(InputSourceModel inputSourceModel)
    {
        // Clears IsSelected on the previous model before marking the new one.
        if (SelectSourceModel != null)
        {
            SelectSourceModel.IsSelected = false;
        }

        if (inputSourceModel != null)
        {
            inputSourceModel.IsSelected = true;
        }

        SelectSourceModel = inputSourceModel;
        if (inputSourceModel?.VideoSourceInfo != null)
        {
            // Placeholders show the source's allowed range. Example: MinWidth 640 and MaxWidth
            // 3840 show "640-3840".
            CustomerWidthPlaceholderText = $"{inputSourceModel.VideoSourceInfo.HdmiInfo.MinWidth}-{inputSourceModel.VideoSourceInfo.HdmiInfo.MaxWidth}";
            CustomerHeightPlaceholderText = $"{inputSourceModel.VideoSourceInfo.HdmiInfo.MinHeight}-{inputSourceModel.VideoSourceInfo.HdmiInfo.MaxHeight}";
        }
        UpdateScaleBoundaryTipState();
    }

    private void TimeCommand(object obj)
    {
        ShowTimeView();
    }

    /// <summary>
    /// Opens the timing dialog. Saving a V1 policy copies its conditions into tempConfigData and
    /// the preserved copy so the next V1 send carries them, and an empty save clears both; the hook
    /// is removed after ShowDialog returns.
    /// </summary>
    public void ShowTimeView(Action? confirmAction = null)
    {
        _timeSetView = new InputSourceTimeSetView();
        if (confirmAction != null)
        {
            _timeSetView.ConfirmAction = confirmAction;
        }
        _timeSetVM = (InputSourceTimeSetVM)_timeSetView.DataContext;
        _timeSetVM.OnV1PolicySaved = saved =>
        {
            tempConfigData = tempConfigData ?? new VideoSourceConfigData();
            tempConfigData.Conditions = saved.Conditions is { Count: > 0 }
                ? CloneVideoSourceConditionList(saved.Conditions) ?? new List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>()
                : new List<global::brireria.Core.Device.Control.VideoSource.Model.Condition>();
            _preservedV1TimingConditions = tempConfigData.Conditions.Count > 0
                ? CloneVideoSourceConditionList(tempConfigData.Conditions)
                : null;
        };
        // The dialog receives the version and the current source list.
        _timeSetVM.LoadData(_version, _inputSourceModels);
        _timeSetView.ShowDialog();
        _timeSetVM.OnV1PolicySaved = null;
    }

    private void WidthCommand(object obj)
    {

    }

    private void HeightCommand(object obj)
    {

    }

    /// <summary>
    /// Disables Apply until the chosen path finishes or fails. Devices with the HDMI output mode
    /// section use it first: in auto mode the output mode switch is offered, otherwise the custom
    /// query path runs; other devices apply to the internal or external source.
    /// </summary>
    private void ApplySendCommand(object obj)
    {
        if (_selectSourceModel == null)
        {
            return;
        }

        ApplyBtnEnable = false;
        NLogHelper.LogInfo($"[InputSourceBase][ApplySendCommand] begin isDisplayHdmi={IsDisplayHDMIOutputModel}, selectSourceIndex={_selectSourceModel?.Index}, isInside={_selectSourceModel?.IsInside}, selectResolution={SelectResolution}, frameRate={FrameRateStr}, zoomState={ZoomState}");
        if(IsDisplayHDMIOutputModel)
        {
            if(IsAutoModel)
            {
                SetVideoSouthMode();
                return;
            }
            SetCustomizeBase();
            return;
        }
        
        if(_selectSourceModel.IsInside)
        {
            SetInsideResolutionInfo();
        }
        else
        {
            SetHDMIResolutionInfo();
        }
    }

    /// <summary>
    /// Applies an EDID resolution to the selected external source, then reloads the panel and
    /// closes the dialog without asking for another reload.
    /// </summary>
    private async Task SetHDMIResolutionInfo()
    {
        if(_selectSourceModel == null)
        {
            return;
        }
        NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] start selectSourceIndex={_selectSourceModel.Index}, selectResolution={SelectResolution}, frameRate={FrameRateStr}, zoomState={ZoomState}, customW={CustomerWidth}, customH={CustomerHeight}");
        EDIDConfig resolution = new ();
        // Custom, empty or unsplittable selections use the custom fields; otherwise width and
        // height are parsed. Example: "1920x1080" gives 1920 and 1080, and a part that fails to
        // parse gives 0.
        if (SelectResolution == Customerstr || SelectResolution == null || SelectResolution.Split("x").Length < 2)
        {
            resolution.EDIDWidth = CustomerWidth;
            resolution.EDIDHeight = CustomerHeight;

        }
        else
        {
            int.TryParse(SelectResolution.Split("x")[0], out int width);
            int.TryParse(SelectResolution.Split("x")[1], out int height);
            resolution.EDIDWidth = width;
            resolution.EDIDHeight = height;
        }

        // A frame rate that is not a whole number, for example "---", shows a failure message.
        if (!int.TryParse(FrameRateStr?.Replace("Hz", ""), out int fieldRate))
        {
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            ApplyBtnEnable = true;
            return;
        }
        resolution.FieldRate = fieldRate;
        resolution.sourceIndex = _selectSourceModel.Index;
        // The model is captured so the later branches keep using it across the awaits.
        var inputSourceModel = _selectSourceModel;

        if(!await SetOutResolutionInfo(resolution))
        {
            TrackInputSourceConfigApply(false);
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Failure);
            ApplyBtnEnable = true;
            return;
        }

        bool videoVersion2 = this._deviceModel.DeviceModel.SFConfig?.ConfigInfo.VideoSource.VideoVersion2 ?? false;
        NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] setOutResolution success, VideoVersion2={videoVersion2}, resolution={resolution.EDIDWidth}x{resolution.EDIDHeight}@{resolution.FieldRate}Hz");

        bool isChange = false;
        bool shouldUpdateScaleBoundary = false;
        // Three refresh paths follow; each reloads with GetInputSourceMode(false) and waits for
        // the result ErrorUCViewMode passes to OnCompleteAction, and the previous handler is put
        // back in finally so the temporary one does not outlive the wait.
        if (!inputSourceModel.IsLinked)
        {
            NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] inputSource not linked -> GetInputSourceMode(false) and wait before close. selectSourceIndex={inputSourceModel.Index}");
            var tcs = new TaskCompletionSource<bool>();
            var prevComplete = ErrorUCViewMode!.OnCompleteAction;
            try
            {
                ErrorUCViewMode!.OnCompleteAction = result => tcs.TrySetResult(result);
                ErrorUCViewMode.SetWorking();
                GetInputSourceMode(false);
                await tcs.Task;
            }
            finally
            {
                ErrorUCViewMode!.OnCompleteAction = prevComplete;
            }
            isChange = true;
        }
        else
        {
            if (videoVersion2)
            {
                NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] VideoVersion2 push supported -> skip polling and wait before close. selectSourceIndex={inputSourceModel.Index}");
                var tcs = new TaskCompletionSource<bool>();
                var prevComplete = ErrorUCViewMode!.OnCompleteAction;
                try
                {
                    ErrorUCViewMode!.OnCompleteAction = result => tcs.TrySetResult(result);
                    ErrorUCViewMode.SetWorking();
                    GetInputSourceMode(false);
                    await tcs.Task;
                }
                finally
                {
                    ErrorUCViewMode!.OnCompleteAction = prevComplete;
                }
                ApplyBtnEnable = true;
                shouldUpdateScaleBoundary = true;
                isChange = true;
            }
            else
            {
                // V1 linked source: polls up to 5 times, 1.5 s apart, so about 7.5 s at most,
                // until the source reports a nonzero size; the reload runs whether or not polling
                // succeeded.
                bool res = false;
                int tryCount = 0;
                while (tryCount < 5 && !res)
                {
                    tryCount++;
                    await Task.Delay(1500);
                    if (await GetInputSourceInfoList())
                    {
                        res = true;
                        NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] readback success tryCount={tryCount}, customVideoSource={customVideoSource?.Width}x{customVideoSource?.Height}, rate={customVideoSource?.Rate}");
                    }
                }
                NLogHelper.LogInfo($"[InputSourceBase][SetHDMIResolutionInfo] readback loop exit res={res} -> GetInputSourceMode(false)");
                
                var tcs = new TaskCompletionSource<bool>();
                var prevComplete = ErrorUCViewMode!.OnCompleteAction;
                try
                {
                    ErrorUCViewMode!.OnCompleteAction = result => tcs.TrySetResult(result);
                    ErrorUCViewMode.SetWorking();
                    GetInputSourceMode(false);
                    await tcs.Task;
                }
                finally
                {
                    ErrorUCViewMode!.OnCompleteAction = prevComplete;
                }
                ApplyBtnEnable = true;
                shouldUpdateScaleBoundary = true;
                isChange = true;
            }
        }

        // Both follow-ups are dispatched to the application dispatcher.
        if (shouldUpdateScaleBoundary)
        {
            Application.Current?.Dispatcher.InvokeAsync(UpdateScaleBoundaryTipState);
        }

        // CloseSettingDialog(false) because every branch above has already reloaded the panel.
        if (isChange)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                TrackInputSourceConfigApply(true);
                CloseSettingDialog(false);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
            });
        }
    }

    /// <summary>
    /// Resolves true when the current report has the selected source with a nonzero width and
    /// height, storing a copy in customVideoSource; any other report, or a failed read, resolves
    /// false.
    /// </summary>
    private Task<bool> GetInputSourceInfoList()
    {
        var tcs = new TaskCompletionSource<bool>();
        VideoSourceService.Instance.GetALLVideoSourceInfo(result =>
        {
            if (result != null && result.IsSuccess)
            {
                var data = result.Data;
                if (data != null)
                {
                    foreach (var item in data.VideoSourceList)
                    {
                        if (item.SourceNum == _selectSourceModel?.Index && item.Height != 0 && item.Width != 0)
                        {
                            this.customVideoSource = (VideoSourceInfo)item.Copy();
                            tcs.SetResult(true);
                            return;
                        }
                    }
                    tcs.SetResult(false);
                    return;
                }
            }
            tcs.SetResult(false);
        });

        return tcs.Task;
    }

    /// <summary>
    /// Applies a zoom toggle: V1 resends the whole HDMI config with IsScale from the current zoom
    /// state, while V2 sends only the zoom value.
    /// </summary>
    private void ZoomChageCommand(object obj)
    {
        // 设置不支持缩放的话，直接返回不做反应
        if (!this.ZoomVisibility)
        {
            return;
        }

        if(Version == InputSourceVersion.V1)
        {
            SetInputSourceModeV1((int)InputSourceTypeV1);
            return;
        }
        SetZoomInfo();
    }

    /// <summary>
    /// An empty serial number skips unregistering; the three topics match those registered in
    /// RegisterChangeSourceEvent.
    /// </summary>
    private void UnregisterInputSourceChangeWebSocketTopics(string? sn)
    {
        if (string.IsNullOrEmpty(sn))
        {
            return;
        }

        var manager = WebSocketManager.Instance;
        manager.UnregisterTopicHandler(sn, MessageTopic.source_switch_step, InputSourceChangeWsTag);
        manager.UnregisterTopicHandler(sn, MessageTopic.screen_source_state_change, InputSourceChangeWsTag);
        manager.UnregisterTopicHandler(sn, MessageTopic.screen_source_change, InputSourceChangeWsTag);
    }
    private void UnRegisterChangeSourceEvent(TreeDeviceItemModel deviceModel)
    {
        if (deviceModel?.DeviceModel != null)
        {
            this.UnregisterInputSourceChangeWebSocketTopics(deviceModel.DeviceModel.Sn);
        }
    }

    private void RegisterChangeSourceEvent(TreeDeviceItemModel deviceModel)
    {

        if (deviceModel != null && deviceModel.DeviceModel != null)
        {
            string deviceSn = deviceModel.DeviceModel.Sn;
            // Each handler checks both the topic and the serial number before acting.
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.DeviceModel?.Sn, MessageTopic.source_switch_step, false, (topic, sn, data) =>
            {
                if (deviceModel.DeviceModel.Sn != sn || topic != MessageTopic.source_switch_step.ToString())
                {
                    return;
                }
                NLogHelper.LogDebug("收到消息:" + Encoding.UTF8.GetString(data.Span));
                var tData = iJsonConvert.DeserializeObject<WSMessage<WSSourceSwitchStep>>(Encoding.UTF8.GetString(data.Span))?.data;
                if (tData == null)
                {
                    return;
                }
                // After a switch step, the panel is fully reloaded only when the switched-to id
                // differs from the shown source.
                if (tData.Step == SourceSwitchStep.AfterSwitch)
                {
                    int? selectedSourceIndex = this.SelectSourceModel?.Index;
                    int? eventSourceIndex = tData.Data?.Id;
                    if (selectedSourceIndex != eventSourceIndex)
                    {
                        GetInputSourceMode(true);
                    }
                }
            }, InputSourceChangeWsTag);

            // Link state changes and source changes share one payload type and both update the
            // matching model in place.
            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.DeviceModel?.Sn, MessageTopic.screen_source_state_change, false, (topic, sn, data) =>
            {
                if (topic == MessageTopic.screen_source_state_change.ToString() && sn.Equals(deviceModel.DeviceModel.Sn))
                {
                    var deserialize = iJsonConvert.DeserializeObject<WSMessage<WSScreenSourceStateChange>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息 :{deserialize}");
                    var tData = deserialize?.data;
                    if (tData != null)
                    {
                        NLogHelper.LogDebug("收到消息 screen_source_state_change:" + iJsonConvert.SerializeObject(tData, 1));
                        GetReportSourceAndUpdateInfo(tData);
                    }
                }
            }, InputSourceChangeWsTag);

            WebSocketManager.Instance.RegisterTopicHandler(deviceModel.DeviceModel?.Sn, MessageTopic.screen_source_change, false, (topic, sn, data) =>
            {
                if (topic == MessageTopic.screen_source_change.ToString() && sn.Equals(deviceModel.DeviceModel.Sn))
                {
                    var deserialize = iJsonConvert.DeserializeObject<WSMessage<WSScreenSourceStateChange>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息 :{deserialize}");
                    var tData = deserialize?.data;
                    if (tData != null)
                    {
                        NLogHelper.LogDebug("收到消息 screen_source_change:" + iJsonConvert.SerializeObject(tData, 1));
                        GetReportSourceAndUpdateInfo(tData);
                    }
                }
            }, InputSourceChangeWsTag);
        }
    }

    private void GetReportSourceAndUpdateInfo(WSScreenSourceStateChange tData)
    {
        // The model is found by SourceNum; an unknown id updates no model but still refreshes the
        // tip.
        InputSourceModel? source = (this.InputSourceModels?.FirstOrDefault(x => x.VideoSourceInfo?.SourceNum == tData.Id));
        UpdateInputSourceInfo(source, tData);
        UpdateScaleBoundaryTipState();
    }

    private static void UpdateInputSourceInfo(InputSourceModel? source, WSScreenSourceStateChange tData)
    {
        if (source == null)
        {
            return;
        }
        // Status 1 means linked and any other value unlinked. Example: status 1 at 1920 by 1080
        // and 60 gives ResolutionInfo "1920x1080@60Hz"; an unlinked source gets empty text while
        // its size and rate are still copied.
        source.IsLinked = tData.SourceStatus == 1;
        source.VideoSourceInfo.LinkStatus = tData.SourceStatus == 1;
        source.VideoSourceInfo.Rate = tData.Rate;
        source.VideoSourceInfo.Height = (int)tData.Height;
        source.VideoSourceInfo.Width = (int)tData.Width;
        // EDID values are copied only when both the model and the message carry EDID info.
        if (source.VideoSourceInfo.EdidInfo != null && tData.EdidInfo != null)
        {
            source.VideoSourceInfo.EdidInfo.Rate = tData.EdidInfo.Rate;
            source.VideoSourceInfo.EdidInfo.Height = tData.EdidInfo.Height;
            source.VideoSourceInfo.EdidInfo.Width = tData.EdidInfo.Width;
        }
        source.ResolutionInfo = source.IsLinked ? $"{source.VideoSourceInfo.Width}x{source.VideoSourceInfo.Height}@{source.VideoSourceInfo.Rate}Hz" : "";
        source.CustomRate = source.VideoSourceInfo.Rate;
        source.CustomWidth = source.VideoSourceInfo.Width;
        source.CustomHeight = source.VideoSourceInfo.Height;
    }
}
