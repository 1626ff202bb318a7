using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Program.Models.JsonModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Helper;
using Config;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Device.Control;
using Brireria.Core.Device.Model;
using Brireria.UI.Common;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.Model;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.TrackingPoint;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using brireria.Core.Device.Protocol;
using Brireria.Core.Program.Publish;
using System.Drawing;
using System.IO;
using System.Windows.Input;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;
using System.Threading.Tasks;
using Brireria.UI.MonitorControl.View.UserControlView;
using brireria.Core.Device.Model;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Brireria.Bll.Model;
using Brireria.Bll.Program;
using Brireria.UI.MonitorControl.View;
using Brireria.Bll.JTTraffic;
using Brireria.Bll.Device;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : Base.Uitls.Models.LifecycleViewModelBase
    {
        private int _playSettingsApplyRemaining;
        private const int DefaultAutoSpliceMaxAmount = 8;

        private static void TrackPc(TerminalControlOperationType op, bool success, string value = "", string reason = "")
        {
            MonitorControlTrackingUtil.TrackDeviceAction(op, PlayControlService.Instance.DeviceModel, success, value, reason);
        }

        private string BuildInputPlaySettingsTrackingValue()
        {
            string screenMode = FileMode == "FULL" ? "全屏铺满" : "保持纵横比";
            // A negative duration is clamped to zero before formatting. The "hh" format drops
            // whole days, so 90000000 ms is shown as 01:00:00.
            string loopTime = TimeSpan.FromMilliseconds(Duration <= 0 ? 0 : Duration).ToString(@"hh\:mm\:ss");
            string spliceMode = IsChecked_LeftToRight ? "从左向右" : "从右向左";
            string spliceMethod = IsChecked_Amount ? "按数量" : "按宽度";
            // In width mode the recorded value is the number of screens, Width / ScreenWidth, with
            // a minimum of 1. For example, width 3840 on a 1920 screen gives 2, and a zero or
            // negative screen width gives 1 so the division never divides by zero.
            string spliceValue = IsChecked_Amount
                ? Amount.ToString()
                : Math.Max(1, ScreenWidth <= 0 ? 1 : Width / ScreenWidth).ToString();

            // The tracking value is JSON built from the current UI state, not from what the device
            // confirmed, and its labels are the Chinese display strings.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                playSettings = new
                {
                    autoPlay = IsSingleOpen ? "开" : "关",
                    interval = loopTime,
                    screenMode
                },
                spliceSettings = new
                {
                    spliceEnabled = IsMutiScreenOpen ? "开" : "关",
                    spliceMode,
                    spliceMethod,
                    spliceValue
                }
            });
        }

        /// <summary>
        /// Only the features the device supports are compared with their loaded backups, so
        /// unsupported settings never cause the base apply.
        /// </summary>
        private bool HasBasePendingChanges()
        {
            if (IsSupportVolume && AudioValue != AudioValueBack)
                return true;
            if (IsSupportSyncPlay && SyncPlay != SyncPlayBack)
                return true;
            if (IsSupportRotation && SelectRotation != SelectRotationBack)
                return true;
            if (IsSupportPresetPicture && LogoPresetImageName != PresetImageLogoBack?.ImageName)
                return true;
            // Without preset-picture support, any chosen preset image path counts as a change,
            // because there is no stored name to compare against.
            if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram &&
                !string.IsNullOrEmpty(LogoPresetImagePath))
                return true;
            if (IsSupportBootAnimation &&
                LogoImageName != StartingUpLogoBack?.ImageName &&
                LogoImageName != DefaultlogoImageName)
                return true;

            return false;
        }

        /// <summary>
        /// This must stay in step with HasBasePendingChanges and with the operations OnApplyBase
        /// actually sends. If the count is higher than the callbacks that arrive, the success event
        /// is never tracked; if it is lower, success is tracked too early.
        /// </summary>
        private int CountBasePendingOperations()
        {
            int n = 0;
            if (IsSupportVolume && AudioValue != AudioValueBack) n++;
            if (IsSupportSyncPlay && SyncPlay != SyncPlayBack) n++;
            if (IsSupportRotation && SelectRotation != SelectRotationBack) n++;
            // The preset-image checks are exclusive, so at most one preset operation is counted,
            // the same as in HasBasePendingChanges.
            if (IsSupportPresetPicture && LogoPresetImageName != PresetImageLogoBack?.ImageName) n++;
            else if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram && !string.IsNullOrEmpty(LogoPresetImagePath)) n++;

            // Selecting the default logo name is not counted as a boot-animation change, even when
            // it differs from the stored value.
            if (IsSupportBootAnimation && LogoImageName != StartingUpLogoBack?.ImageName && LogoImageName != DefaultlogoImageName)
                n++;

            return n;
        }

        private void BeginPlaySettingsApplyBatch()
        {
            // The counter has to be set before any apply request goes out. If it were set after, a
            // fast callback would see zero and be dropped.
            _playSettingsApplyRemaining = CountBasePendingOperations();
        }

        private void NotifyPlaySettingsApplyCompleted(bool success, string reason = "")
        {
            // A zero counter means no batch is open or the batch has already finished or failed,
            // so callbacks arriving outside a batch are ignored.
            if (_playSettingsApplyRemaining <= 0)
            {
                return;
            }

            // The first failure records the failure and sets the counter to zero, so later
            // callbacks from the same batch return early and neither a second failure nor a
            // success is tracked.
            if (!success)
            {
                TrackPc(TerminalControlOperationType.PlaySettings, false, "", reason);
                _playSettingsApplyRemaining = 0;
                return;
            }

            // Each successful completion uses up one expected operation; only the last one records
            // a single success event. With 3 pending changes, success is tracked on the third
            // callback.
            _playSettingsApplyRemaining--;
            if (_playSettingsApplyRemaining == 0)
            {
                TrackPc(TerminalControlOperationType.PlaySettings, true);
            }
        }

        #region PassiveItems
        private bool _isNoItem;
        public bool IsNoItem
        {
            get => _isNoItem;
            set => SetProperty(ref _isNoItem, value);
        }

        private int _ScreenWidth;
        public int ScreenWidth
        {
            get => _ScreenWidth;
            set => SetProperty(ref _ScreenWidth, value);
        }

        private int _ScreenHeight;
        public int ScreenHeight
        {
            get => _ScreenHeight;
            set => SetProperty(ref _ScreenHeight, value);
        }


        private bool _isShowRenderMode;
        public bool IsShowRenderMode
        {
            get => _isShowRenderMode;
            set
            {
                SetProperty(ref _isShowRenderMode, value);
            }
        }

        private bool _isAFBC;
        public bool IsAFBC
        {
            get => _isAFBC;
            set
            {
                SetProperty(ref _isAFBC, value);
            }
        }

        private bool _isOpenAfbc;
        public bool IsOpenAfbc
        {
            get => _isOpenAfbc;
            set
            {
                // The apply happens only when the value actually changes, so setting the same
                // state again does not send another request.
                if (SetProperty(ref _isOpenAfbc, value))
                {
                    SetAfbc(_isOpenAfbc);
                }
            }
        }

        private MemberValue _selectedRenderMode;
        public MemberValue SelectedRenderMode
        {
            get => _selectedRenderMode;
            set
            {
                if (SetProperty(ref _selectedRenderMode, value))
                {
                    // A null selection is allowed, for example while the list is cleared, and is
                    // never sent to the device.
                    if (_selectedRenderMode is not null)
                        SetRenderMode((RenderType)_selectedRenderMode.Mvalue);
                }
            }
        }

        public ObservableCollection<MemberValue> RenderModeList
        {
            get => _renderModeList;
            set
            {
                SetProperty(ref _renderModeList, value);
            }
        }

        public static ObservableCollection<MemberValue> GetRenderModeList()
        {
            return new() {
                new MemberValue() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_OpenGL"), Mvalue = (int)RenderType.OpenGL},
                new MemberValue() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_SurfaceView"), Mvalue = (int)RenderType.SurfaceView},
            };
        }



        public System.Windows.Input.ICommand LoadDataCommand { get; set; }
        public System.Windows.Input.ICommand SetDataCommand { get; set; }
        public void LoadData(object parameter)
        {
            // Only an explicit true parameter counts as a manual refresh, so automatic reloads
            // that pass null or another object are not tracked.
            bool isManualRefresh = parameter is bool b && b;
        
            #region 设备刷新界面需要清空界面资源缓存，避免显示废弃数据
            // Preset image fields are cleared before reading the device, so a device without
            // preset data does not show the previous device's image.
            LogoPresetImage = null;
            LogoPresetImageName = "";
            LogoPresetImagePath = "";
            #endregion

            var currentDevice = PlayControlService.Instance.DeviceModel;
            ScreenHeight = currentDevice?.Height ?? 0;
            // DisplayWidth takes priority when it is positive; otherwise the physical Width is
            // used. With no device, both sizes are zero.
            ScreenWidth = currentDevice is not null ? currentDevice.DisplayWidth > 0 ? currentDevice.DisplayWidth : currentDevice.Width : 0;
            if (currentDevice is not null && currentDevice.SFConfig is not null && currentDevice.SFConfig.ConfigInfo.PlayManager is not null)
            {
                // The render mode is decided first, because the IsNoItem check below reads
                // IsShowRenderMode.
                JudgmentRenderMode(currentDevice);

                var playManage = currentDevice.SFConfig.ConfigInfo.PlayManager;
                if (playManage.SimpleUDiskProgram)
                {
                    IsSuportSingle = true;
                    NLogHelper.LogDebug("设备支持单机播放");
                    LoadSingleInfo(false);
                }
                else
                {
                    IsSuportSingle = false;
                    NLogHelper.LogDebug("设备不支持单机播放");
                }

                var screenConfig = currentDevice.SFConfig.ConfigInfo.ScreenConfig;
                if (screenConfig.AutoSplice)
                {
                    IsSuportMutiScreen = true;
                    NLogHelper.LogDebug("设备支持多屏拼接");
                    LoadMutiScreenInfo();
                }
                else
                {
                    IsSuportMutiScreen = false;
                    NLogHelper.LogDebug("设备不支持多屏拼接");
                }

                if (currentDevice.SFConfig.ConfigInfo.Traffic.Monitoring_Control)
                {
                    IsSuportTextBox = IsSuportVirtualConnection = true;
                    NLogHelper.LogDebug("JT交通监控功能支持");
                    OnLoadTextBox(null);
                    OnLoadVirtualConnection(null);
                }
                else
                {
                    IsSuportTextBox = IsSuportVirtualConnection = false;
                    NLogHelper.LogDebug("JT交通监控功能不支持");
                }
            

                // The base section's items follow the device's function config: volume, sync
                // play, rotation, preset picture / backup preset program; the section shows when
                // any of them is supported.
                var configInfo = currentDevice.SFConfig.ConfigInfo;
                IsSupportVolume = configInfo.Voice;
                IsSupportSyncPlay = configInfo.SyncPlay;
                IsSupportRotation = configInfo.Rotation?.IsSupport == true;
                IsSupportPresetPicture = playManage.PresetPicture;
                IsSupportBackupsAndPresetProgram = playManage.BackupsAndPresetProgram;
                IsSupportCustomizeImage = playManage.CustomizeImage;
                IsSuportBase = IsSupportVolume || IsSupportSyncPlay || IsSupportRotation || IsSupportPicture || IsSupportBootAnimation;
                LoadBaseInfo();

                // IsNoItem is true only when every section is hidden, which shows the empty
                // placeholder.
                if (IsSuportSingle || IsSuportMutiScreen || IsSuportTextBox || IsSuportTextBox || IsSuportBase || IsShowRenderMode)
                {
                    IsNoItem = false;
                }
                else
                {
                    IsNoItem = true;
                }

                // The spinner flags are reset only when the play manager config was found;
                // otherwise any spinning buttons keep their state.
                IsBaseBtnRotating = false;
                IsMutiScreenBtnRotating = false;
                IsSingleBtnRotating = false;
            }
            else
            {
                NLogHelper.LogDebug("未找到设备播放功能列表");
            }

            if (isManualRefresh)
            {
                // A refresh succeeds under the same condition as the main branch above: a device
                // whose config has a play manager.
                var ok = currentDevice is not null && currentDevice.SFConfig?.ConfigInfo.PlayManager is not null;
                TrackPc(
                    TerminalControlOperationType.ReadPlayConfig,
                    ok,
                    reason: ok ? string.Empty : "未找到设备播放功能列表");
            }
        }

        /// <summary>
        /// Each section is applied only when it differs from its last loaded state. When nothing
        /// was loaded before, the section is applied unconditionally.
        /// </summary>
        public void SetData(object parameter)
        {
            var currentDevice = PlayControlService.Instance.DeviceModel;
            if (currentDevice is not null && currentDevice.SFConfig is not null && currentDevice.SFConfig.ConfigInfo.PlayManager is not null)
            {
                var playManage = currentDevice.SFConfig.ConfigInfo.PlayManager;
                if (playManage.SimpleUDiskProgram)
                {
                    IsSuportSingle = true;
                    if (LastStandAlonePlayManageInfo is not null)
                    {
                        if (LastStandAlonePlayManageInfo.Enable != IsSingleOpen || LastStandAlonePlayManageInfo.Duration != Duration
                            || LastStandAlonePlayManageInfo.FileMode != FileMode || LastStandAlonePlayManageInfo.InAnimation != SelectedAnimationType.Mvalue)
                        {
                            NLogHelper.LogDebug("设置，设备支持单机播放");
                            OnApplySingle(null);
                        }
                        else
                        {
                            IsSingleBtnEnabled = false;
                        }
                    }
                    else
                    {
                        IsSingleBtnEnabled = true;
                        OnApplySingle(null);
                    }
                }
                else
                {
                    IsSuportSingle = false;
                    NLogHelper.LogDebug("设置，设备不支持单机播放");
                }

                var screenConfig = currentDevice.SFConfig.ConfigInfo.ScreenConfig;
                if (screenConfig.AutoSplice)
                {
                    IsSuportMutiScreen = true;
                    if (LastAutoSpliceManageInfo is not null)
                    {
                        // A splice slave device sends its splice settings only in legacy mode;
                        // otherwise its changes are not applied and the button is disabled.
                        if (PlayControlService.Instance.IsAutoSpliceDirty(LastAutoSpliceManageInfo,
                                CollectAutoSpliceUiState()) &&
                            (IsLegacySplice || !IsSpliceSlaveDevice))
                        {
                            IsMutiScreenBtnEnabled = true;
                            NLogHelper.LogDebug("设置，设备支持多屏拼接");
                            OnApplyMutiScreen(null);
                        }
                        else
                        {
                            IsMutiScreenBtnEnabled = false;
                        }
                    }
                    else
                    {
                        IsMutiScreenBtnEnabled = true;
                        OnApplyMutiScreen(null);
                    }
                }
                else
                {
                    IsSuportMutiScreen = false;
                    NLogHelper.LogDebug("设置，设备不支持多屏拼接");
                }

                if (currentDevice.SFConfig.ConfigInfo.Traffic.Monitoring_Control)
                {
                    IsSuportVirtualConnection = true;
                    if (IsVirtualConnectionBack != IsVirtualConnection || TimeThresholdBack != TimeThreshold || PlayProgramNumberBack != PlayProgramNumber)
                    {
                        IsVirtualConnectionBtnEnabled = true;
                        NLogHelper.LogDebug("设置，JT交通监控功能支持");
                        OnApplyVirtualConnection(null);
                    }
                    else
                    {
                        IsVirtualConnectionBtnEnabled = false;
                    }
                }
                else
                {
                    IsSuportVirtualConnection = false;
                    NLogHelper.LogDebug("设置，JT交通监控功能不支持");
                }
            }
            else
            {
                NLogHelper.LogDebug("未找到设备播放功能列表");
            }

            // The base settings are applied outside the play manager check, so they depend only on
            // IsSuportBase and the pending-change comparison.
            if (IsSuportBase && HasBasePendingChanges())
                OnApplyBase(null);

            // The screen size is read again after applying, so later width-based splice values use
            // the device's current dimensions.
            ScreenHeight = currentDevice?.Height ?? 0;
            ScreenWidth = currentDevice is not null ? currentDevice.DisplayWidth > 0 ? currentDevice.DisplayWidth : currentDevice.Width : 0;
        }

        /// <summary>
        /// When the device offers a per-mode capability list, only the modes it reports are listed.
        /// Devices that only have the older switch flag get both modes.
        /// </summary>
        private void JudgmentRenderMode(DeviceModel currentDevice)
        {
            if (currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode.IsSupport)
            {
                // The selector is shown only for high-level logins, but the list is still filled,
                // so a later login message can reveal it without reloading.
                if (Config.CommonAppConfig.IsHighLevelLogin)
                {
                    IsShowRenderMode = true;
                }
                RenderModeInfo renderModeInfo = currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode;
                RenderModeList.Clear();
                if (renderModeInfo.IsSupportOpenGLRenderMode)
                {
                    RenderModeList.Add(new MemberValue
                    {
                        Member = ResourceDictionaryManager.GetResource("ScreenCtl_OpenGL"),
                        Mvalue = (int)RenderType.OpenGL,
                    });
                    NLogHelper.LogDebug("设备新版支持渲染模式OpenGL");
                }
                if (renderModeInfo.IsSupportSurfaceViewRenderMode)
                {
                    RenderModeList.Add(new MemberValue
                    {
                        Member = ResourceDictionaryManager.GetResource("ScreenCtl_SurfaceView"),
                        Mvalue = (int)RenderType.SurfaceView,
                    });
                    NLogHelper.LogDebug("设备新版支持渲染模式SurfaceView");
                }
                LoadRenderMode();
            }
            else if (currentDevice.SFConfig.ConfigInfo.PlayManager.EnableRenderModeSwitch)
            {
                RenderModeList = GetRenderModeList();
                if (Config.CommonAppConfig.IsHighLevelLogin)
                {
                    IsShowRenderMode = true;
                }
                NLogHelper.LogDebug("设备支持渲染模式");
                LoadRenderMode();
            }
            else
            {
                IsShowRenderMode = false;
                NLogHelper.LogDebug("设备不支持渲染模式");
            }
        }

        /// <summary>
        /// This re-evaluates visibility after a login-level change, using the same support test as
        /// JudgmentRenderMode.
        /// </summary>
        private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
        {
            var currentDevice = PlayControlService.Instance.DeviceModel;
            if (currentDevice.SFConfig is not null)
            {
                if (currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode.IsSupport || (!currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode.IsSupport && currentDevice.SFConfig.ConfigInfo.PlayManager.EnableRenderModeSwitch))
                {
                    if (Config.CommonAppConfig.IsHighLevelLogin)
                    {
                        IsShowRenderMode = true;
                    }
                    else
                    {
                        IsShowRenderMode = false;
                    }
                }
            }
        }

        private bool _isSuportBase;
        public bool IsSuportBase
        {
            get => _isSuportBase;
            set => SetProperty(ref _isSuportBase, value);
        }

        private void SetRenderMode(RenderType renderType)
        {
            PlayControlService.Instance.SetRenderMode((result) =>
            {
                if (result is not null && result.IsSuccess && result.Data is not null)
                {
                    IsAFBC = result.Data.IsSupportAFBC;
                    // The backing field and the change notification are set directly instead of
                    // going through the setter. Going through the setter would call SetRenderMode
                    // again and loop.
                    _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == (int)result.Data.RenderType);
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("SelectedRenderMode"));
                    NLogHelper.LogDebug("设置渲染模式成功");
                    ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), ResourceDictionaryManager.GetResource("ScreenCtl_RenderingMode")), Common.Enum.ResultType.Success);
                    // The compression state is fetched again after a successful mode change,
                    // because the device may report a different value under the new render mode.
                    PlayControlService.Instance.GetAfbc((a) =>
                    {
                        if (a is not null && a.IsSuccess && a.Data is not null)
                        {
                            // This also bypasses the IsOpenAfbc setter, so displaying the device's
                            // value does not send a SetAfbc request back.
                            _isOpenAfbc = a.Data.Value;
                            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsOpenAfbc"));
                            NLogHelper.LogDebug("获取AFBC状态成功");
                        }
                        else
                        {
                            NLogHelper.LogDebug("获取AFBC状态失败");
                        }
                    });
                }
                else
                {
                    NLogHelper.LogDebug("设置渲染模式失败");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), Common.Enum.ResultType.Fail);
                }
            }, renderType);
        }

        #endregion PassiveItems

        #region Base

        private bool _isSuportSingle;

        private bool _isSuportMutiScreen;


        private bool _isSupportVolume;

        private bool _isSupportSyncPlay;

        private bool _isSupportRotation;

        private bool _isSupportPicture;

        private bool _isSupportPresetPicture;

        private bool _isSupportBackupsAndPresetProgram;

        private bool _isSupportBootAnimation;

        private bool _IsBaseLoading = false;
        private bool _isBaseError;
        
        private bool _isBaseBtnRotating;
        
        private bool _isBaseBtnEnabled;

        //音量

        private double _audioValue;
        private double _audioValueBack;

        // 同步播放

        private bool _syncPlay;
        private bool _syncPlayBack;


        // 旋转

        private ObservableCollection<string> _rotationList;

        private int _selectRotation;

        private int _selectRotationBack;

        private bool _selectRotationImage;
        private string _backup_NewTime;

        // screen string
        private string _screenString;

        // 启动画面

        private StartingUpLogoManageInfo _startingUpLogoBack;
        private StartingUpLogoManageInfo _startingUpLogo;

        private BitmapImage _logoImage;

        private string _logoImagePath;

        private const string DefaultlogoImageName = "Logo.png";

        // 导播板显示

        private PresetImage _presetImageLogoBack;
        private PresetImage _presetImageLogo;
        private BitmapImage _logoPresetImage;
        private string _logoPresetImagePath;

        #endregion Base

        #region SingleItems
        private bool _isTesting;
        #region 节目刷新状态小圆圈计时器

        private bool _isBusy = false; // 状态标志，表示是否正在执行异步操作
        private readonly System.Windows.Threading.DispatcherTimer _timer; // 当前线程的计时器

        #endregion

        private bool _IsSingleLoading = false;
        private bool _isSingleError;
        
        private bool _isSingleBtnRotating;

        private bool _isSingleBtnEnabled;
        private ObservableCollection<MemberValue> animationTypeList;

        private int _selectedMvalue;

        private MemberValue selectedAnimationType;

        private bool _isChecked_ORIGINAL_RATIO;

        private bool _isSingleOpen;

        private long _duration;

        private StandAlonePlayManageInfo _lastStandAlonePlayManageInfo;

        #endregion SingleItems

        #region MutiScreenItems
       
        private bool _ismutiScreenLoading = false;
        private bool _isMutiScreenError;
       
        private bool _isMutiScreenBtnRotating;

        private bool _isMutiScreenBtnEnabled;

        private bool _isChecked_LeftToRight;
        private bool _isChecked_RightToLeft;

        private bool _isChecked_Amount;
        private bool _isChecked_Width;

        private int _maxAmount;
        private int _amount;
        private int _width;

        private string _widthStringTips;

        private bool _isSpliceSlaveDevice;  // 当前设备是否为从机设备（非是否支持）

        private int _selectedSpliceMode;
        private bool _isMutiScreenOpen;

        private AutoSpliceManageInfo _lastAutoSpliceManageInfo;

        #endregion MutiScreenItems

        #region TextBox
        private bool _IsTextBoxLoading = false;
        private bool _isTextBoxError;
        
        private bool _isTextBoxBtnRotating;
        
        private bool _isTextBoxBtnEnabled;

        private bool _isSuportTextBox;

        private bool _isTextAntiAliasing;

        private bool _isTextAdaptation;

        private bool _isStreamingPlayback;

        #endregion TextBox
       
        #region VirtualConnection
        private bool _IsVirtualConnectionLoading = false;
        private bool _isVirtualConnectionError;

        private bool _isVirtualConnectionBtnRotating;

        private bool _isVirtualConnectionBtnEnabled;

        private bool _isSuportVirtualConnection;

        private bool _isVirtualConnection;

        private bool _isVirtualConnectionBack;

        #endregion VirtualConnection
        #region Customize_Image
        private bool _customizeImage;

        private bool _hasCustomizeImage;

        private BitmapImage _customizeImageBitMap;
       
        private bool _isOffLineButtonVisible;
        

        #endregion Customize_Image

        /// <summary>
        /// Asks the device to switch hardware buffer compression on or off. The result arrives in a
        /// callback, and any failure puts the toggle back to its previous state.
        /// </summary>
        private void SetAfbc(bool isOpen)
        {
            PlayControlService.Instance.SetAfbc(new Action<ResultData<OperateAfbcResult>>(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    if (result.Data.Value == true)
                    {
                        NLogHelper.LogDebug("设置AFBC成功");
                        ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), "AFBC"), ResultType.Successful);
                    }
                    else
                    {
                        // Failure reported by the device: flip the field back to undo the user's
                        // toggle. The field is assigned directly, not through the property, so the
                        // undo does not go through the IsOpenAfbc setter. The change is then
                        // raised by hand so the binding shows the restored value.
                        _isOpenAfbc = !_isOpenAfbc;
                        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOpenAfbc)));
                        NLogHelper.LogDebug("设置AFBC失败");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Warning);
                    }
                }
                else
                {
                    // Null result, failed call or missing data is treated the same as a refusal,
                    // so the toggle is undone in this case too.
                    _isOpenAfbc = !_isOpenAfbc;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOpenAfbc)));
                    NLogHelper.LogDebug("设置AFBC失败");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Warning);
                }
            }), isOpen);
        }
        /// <summary>
        /// 渲染模式
        /// </summary>
        private ObservableCollection<MemberValue> _renderModeList = GetRenderModeList();
        /// <summary>
        /// Reads the render mode and the compression state as two separate requests. Their
        /// callbacks can arrive in either order, and neither depends on the other.
        /// </summary>
        private void LoadRenderMode()
        {
            PlayControlService.Instance.GetRenderMode(new Action<ResultData<RenderMode>>(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    this.IsAFBC = result.Data.IsSupportAFBC;
                    // The field is set directly and the change raised by hand, so the selection is
                    // not applied through the property setter. If the device reports a render type
                    // that is not in the list, FirstOrDefault leaves the selection null.
                    _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == (int)result.Data.RenderType);
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedRenderMode)));
                    NLogHelper.LogDebug("获取渲染模式成功");
                }
                else
                {
                    // A failed read clears the selection instead of keeping a value that may be
                    // stale.
                    SelectedRenderMode = null;
                    NLogHelper.LogDebug("获取渲染模式失败");
                }
            }));
            PlayControlService.Instance.GetAfbc(new Action<ResultData<OperateAfbcResult>>(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // A failed read leaves the toggle at its current value, so it may not match
                    // the device.
                    _isOpenAfbc = result.Data.Value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOpenAfbc)));
                    NLogHelper.LogDebug("获取AFBC状态成功");
                }
                else
                {
                    NLogHelper.LogDebug("获取AFBC状态失败");
                }
            }));
        }

        #region Public Property
        /// <summary>
        /// 获取或设置是否支持单屏播出
        /// </summary>
        public bool IsSuportSingle
        {
            get { return _isSuportSingle; }
            set { SetProperty(ref _isSuportSingle, value); }
        }

        /// <summary>
        /// 获取或设置是否支持多屏拼接
        /// </summary>
        public bool IsSuportMutiScreen
        {
            get { return _isSuportMutiScreen; }
            set { SetProperty(ref _isSuportMutiScreen, value); }
        }

        /// <summary>
        /// 获取或设置是否支持在线音量
        /// </summary>
        public bool IsSupportVolume
        {
            get { return _isSupportVolume; }
            set { SetProperty(ref _isSupportVolume, value); }
        }

        /// <summary>
        /// 获取或设置是否支持同步播放
        /// </summary>
        public bool IsSupportSyncPlay
        {
            get { return _isSupportSyncPlay; }
            set { SetProperty(ref _isSupportSyncPlay, value); }
        }

        /// <summary>
        /// 获取或设置是否支持屏幕旋转方向
        /// </summary>
        public bool IsSupportRotation
        {
            get { return _isSupportRotation; }
            set { SetProperty(ref _isSupportRotation, value); }
        }

        /// <summary>
        /// 获取或设置是否支持预置图片
        /// </summary>
        public bool IsSupportPicture
        {
            get { return _isSupportPicture; }
            set
            {
                // This flag is derived from IsSupportPresetPicture and
                // IsSupportBackupsAndPresetProgram, whose setters keep it up to date.
                SetProperty(ref _isSupportPicture, value);
                NLogHelper.LogDebug("是否支持预置节目显隐:" + _isSupportPicture);
            }
        }

        /// <summary>
        /// 获取或设置是否支持预置图片
        /// </summary>
        public bool IsSupportPresetPicture
        {
            get { return _isSupportPresetPicture; }
            set
            {
                SetProperty(ref _isSupportPresetPicture, value);
                // IsSupportPicture is the OR of the two preset flags. Setting either flag
                // recomputes it, so the two setters must stay in sync.
                if (IsSupportPresetPicture || IsSupportBackupsAndPresetProgram)
                {
                    IsSupportPicture = true;
                }
                else
                {
                    IsSupportPicture = false;
                }
            }
        }

        /// <summary>
        /// 获取或设置是否支持备播预置节目
        /// </summary>
        public bool IsSupportBackupsAndPresetProgram
        {
            get { return _isSupportBackupsAndPresetProgram; }
            set
            {
                // Keeps IsSupportPicture equal to the OR of the two preset flags; see
                // IsSupportPresetPicture.
                SetProperty(ref _isSupportBackupsAndPresetProgram, value);
                if (IsSupportPresetPicture || IsSupportBackupsAndPresetProgram)
                {
                    IsSupportPicture = true;
                }
                else
                {
                    IsSupportPicture = false;
                }
            }
        }

        /// <summary>
        /// 获取或设置是否支持开机动画
        /// </summary>
        public bool IsSupportBootAnimation
        {
            get { return _isSupportBootAnimation; }
            set { SetProperty(ref _isSupportBootAnimation, value); }
        }

        #endregion

        #region Base
        /// <summary>
        /// base基础设置是否正在加载
        /// </summary>
        public bool IsBaseLoading
        {
            get => _IsBaseLoading;
            set { SetProperty(ref _IsBaseLoading, value); }
        }

        /// <summary>
        /// base基础设置操作失败提示
        /// </summary>
        private string _baseErrorMsg = "";
        public string BaseErrorMsg
        {
            get { return _baseErrorMsg; }
            set { SetProperty(ref _baseErrorMsg, value); }
        }

        /// <summary>
        /// base基础设置操作失败
        /// </summary>
        public bool IsBaseError
        {
            get { return _isBaseError; }
            set { SetProperty(ref _isBaseError, value); }
        }

        /// <summary>
        /// base基础设置按钮旋转中
        /// </summary>
        public bool IsBaseBtnRotating
        {
            get => _isBaseBtnRotating;
            set { SetProperty(ref _isBaseBtnRotating, value); }
        }

        /// <summary>
        /// base基础设置按钮是否可以点击
        /// </summary>
        public bool IsBaseBtnEnabled
        {
            get { return _isBaseBtnEnabled; }
            set { SetProperty(ref _isBaseBtnEnabled, value); }
        }

        /// <summary>
        /// 音量
        /// </summary>
        public double AudioValue
        {
            // Volume is stored and read as a whole number. The cast truncates, so 37.8 from a
            // slider becomes 37.
            get { return (int)_audioValue; }
            set { SetProperty(ref _audioValue, (int)value); }
        }

        /// <summary>
        /// Volume value last read from the device. The base apply button compares AudioValue
        /// against it.
        /// </summary>
        public double AudioValueBack
        {
            get { return (int)_audioValueBack; }
            set { SetProperty(ref _audioValueBack, (int)value); }
        }

        /// <summary>
        /// 同步播放
        /// </summary>
        public bool SyncPlay
        {
            get => _syncPlay;
            set { SetProperty(ref _syncPlay, value); }
        }

        /// <summary>
        /// Sync play value last read from the device, used to tell whether the user changed it.
        /// </summary>
        public bool SyncPlayBack
        {
            get => _syncPlayBack;
            set { SetProperty(ref _syncPlayBack, value); }
        }

        /// <summary>
        /// 屏幕旋转方向
        /// </summary>
        public ObservableCollection<string> RotationList
        {
            get => _rotationList;
            set { SetProperty(ref _rotationList, value); }
        }

        /// <summary>
        /// Index of the selected entry in RotationList, compared against SelectRotationBack.
        /// </summary>
        public int SelectRotation
        {
            get => _selectRotation;
            set { SetProperty(ref _selectRotation, value); }
        }

        public int SelectRotationBack
        {
            get => _selectRotationBack;
            set { SetProperty(ref _selectRotationBack, value); }
        }

        /// <summary>
        /// 是否支持图片旋转
        /// </summary>
        public bool SelectRotationImage
        {
            get => _selectRotationImage;
            set { SetProperty(ref _selectRotationImage, value); }
        }

        public string Backup_NewTime
        {
            get { return _backup_NewTime; }
            set { SetProperty(ref _backup_NewTime, value); }
        }


        /// <summary>
        /// Device resolution shown as "width*height", for example "1920*1080".
        /// </summary>
        public string ScreenString
        {
            get { return _screenString; }
            set
            {
                SetProperty(ref _screenString, value);
            }
        }

        /// <summary>
        /// logo可设置尺寸宽度
        /// </summary>
        private long _logoImageWidth = 1920;
        public long LogoImageWidth
        {
            get { return _logoImageWidth; }
            set { SetProperty(ref _logoImageWidth, value); }
        }

        /// <summary>
        /// logo可设置尺寸高度
        /// </summary>
        private long _logoImageHeight = 1080;
        public long LogoImageHeight
        {
            get { return _logoImageHeight; }
            set { SetProperty(ref _logoImageHeight, value); }
        }

        /// <summary>
        /// 远程logo图片路径
        /// </summary>
        private string _remoteLogoImagePath = "/sdcard/BootAnimation";
        public string RemoteLogoImagePath
        {
            get { return _remoteLogoImagePath; }
            set { SetProperty(ref _remoteLogoImagePath, value); }
        }

        /// <summary>
        /// 远程logo预置节目路径
        /// </summary>
        private string _remoteLogoPresetImagePath = "/sdcard/nova/viplex_terminal/uploadTemp";
        public string RemoteLogoPresetImagePath
        {
            get { return _remoteLogoPresetImagePath; }
            set { SetProperty(ref _remoteLogoPresetImagePath, value); }
        }

        /// <summary>
        /// Boot logo settings last read from the device. StartingUpLogo holds the values being
        /// edited.
        /// </summary>
        public StartingUpLogoManageInfo StartingUpLogoBack
        {
            get => _startingUpLogoBack;
            set { SetProperty(ref _startingUpLogoBack, value); }
        }

        public StartingUpLogoManageInfo StartingUpLogo
        {
            get => _startingUpLogo;
            set { SetProperty(ref _startingUpLogo, value); }
        }

        /// <summary>
        /// 开机LOGO开关（编辑中的 StartingUpLogo.Enable）
        /// </summary>
        public bool StartLOGOOpen
        {
            get => StartingUpLogo?.Enable ?? false;
            set
            {
                if (StartingUpLogo == null || StartingUpLogo.Enable == value)
                {
                    return;
                }
                StartingUpLogo.Enable = value;
                RaisePropertyChanged();
            }
        }

        public BitmapImage LogoImage
        {
            set
            {
                SetProperty(ref _logoImage, value);
            }
            get
            {
                return _logoImage;
            }
        }

        public string LogoImagePath
        {
            set
            {
                SetProperty(ref _logoImagePath, value);
            }
            get
            {
                return _logoImagePath;
            }
        }

        private string DefaultLogoImagePath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Image\\Logo.png");
        private string _logoImageName = DefaultlogoImageName;
        public string LogoImageName
        {
            get { return _logoImageName; }
            set { SetProperty(ref _logoImageName, value); }
        }

        /// <summary>
        /// Preset image settings last read from the device. Its ImageName is compared with
        /// LogoPresetImageName.
        /// </summary>
        public PresetImage PresetImageLogoBack
        {
            get => _presetImageLogoBack;
            set { SetProperty(ref _presetImageLogoBack, value); }
        }

        public PresetImage PresetImageLogo
        {
            get => _presetImageLogo;
            set { SetProperty(ref _presetImageLogo, value); }
        }

        public BitmapImage LogoPresetImage
        {
            set
            {
                SetProperty(ref _logoPresetImage, value);
            }
            get
            {
                return _logoPresetImage;
            }
        }

        public string LogoPresetImagePath
        {
            set
            {
                SetProperty(ref _logoPresetImagePath, value);
            }
            get
            {
                return _logoPresetImagePath;
            }
        }

        private string _logoPresetImageName = "预置图片.png";
        public string LogoPresetImageName
        {
            get { return _logoPresetImageName; }
            set { SetProperty(ref _logoPresetImageName, value); }
        }

        private string _logoPresetImageExtension = ".png";
        public string LogoPresetImageExtension
        {
            get { return _logoPresetImageExtension; }
            set { SetProperty(ref _logoPresetImageExtension, value); }
        }

        /// <summary>
        /// 预置节目可设置尺寸宽度
        /// </summary>
        private int _logoPresetImageWidth = 1920;
        public int LogoPresetImageWidth
        {
            get { return _logoPresetImageWidth; }
            set { SetProperty(ref _logoPresetImageWidth, value); }
        }

        /// <summary>
        /// 预置节目可设置尺寸高度
        /// </summary>
        private int _logoPresetImageHeight = 1080;
        public int LogoPresetImageHeight
        {
            get { return _logoPresetImageHeight; }
            set { SetProperty(ref _logoPresetImageHeight, value); }
        }

        /// <summary>
        /// 是否框选显隐测试
        /// </summary>
        public bool IsTesting
        {
            get => _isTesting;
            set
            {
                // The button text and icon are only swapped when the value actually changes, so
                // setting the same value again does nothing.
                if (SetProperty(ref _isTesting, value))
                {
                    if (_isTesting)
                    {
                        // The resource key is stored so that LanguageChanged can reload the text
                        // in the new language for the current test state.
                        _buttonContentRecordKey = "PlayControl_BaseStoptest";
                        ButtonContent = ResourceDictionaryManager.GetResource(_buttonContentRecordKey);
                        ButtonIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("Play_PresetStopDrawingImage");
                    }
                    else
                    {
                        _buttonContentRecordKey = "PlayControl_BaseStarttest";
                        ButtonContent = ResourceDictionaryManager.GetResource(_buttonContentRecordKey);
                        ButtonIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("Play_PresetStartDrawingImage");
                    }
                }
            }
        }

        private string _buttonContentRecordKey = "PlayControl_BaseStarttest";
        private string _ButtonContent = ResourceDictionaryManager.GetResource("PlayControl_BaseStarttest");
        public string ButtonContent
        {
            get { return _ButtonContent; }
            set { SetProperty(ref _ButtonContent, value); }
        }
        private ImageSource _butttonIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("Play_PresetStartDrawingImage");
        public ImageSource ButtonIcon
        {
            get { return _butttonIcon; }
            set { SetProperty(ref _butttonIcon, value); }
        }

        #endregion

        #region Single
        /// <summary>
        /// Waits 400 ms after the last call before acting, so dragging the volume control does not
        /// send a request for every step.
        /// </summary>
        private ActionDebouncer<int> _setVolumnValueDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400), 0);

        /// <summary>
        /// 单屏操作失败提示
        /// </summary>
        private string _singleErrorMsg = "";

        private bool _isChecked_FULL = true;
        /// <summary>
        /// 文件模式
        /// </summary>
        private string _fileMode = "FULL";
        #endregion

        #region Muti
        /// <summary>
        /// 多屏拼接错误提示
        /// </summary>
        private string _mutiScreenErrorMsg = "";

        /// <summary>
        /// 当前设备最小创建窗口的宽度
        /// </summary>
        private int _mutiScreenMinWidth = 1024;

        /// <summary>
        /// 当前设备最大创建窗口的宽度
        /// </summary>
        private int _mutiScreenMaxWidth = 4096;
        #endregion

        #region Splice (多屏显示配置 / 拼接模式 / 本机是拼接从机)

        private bool _isLegacySplice = true;
        /// <summary>
        /// 拼接模式列表（绑定 ComboBox）
        /// </summary>
        private ObservableCollection<MemberValue> _spliceModeList = BuildSpliceModeList();
        #endregion

        #region   输出提示

        /// <summary>
        /// 确认按钮输出框显示
        /// </summary>
        private string _TextBoxErrorMsg = "";

        /// <summary>
        /// 虚拟连接输出框信息
        /// </summary>
        private string _VirtualConnectionErrorMsg = "";

        #region Play virtual connection
        /// <summary>
        /// 节目优先阈值
        /// </summary>
        private int _timeThreshold = 60;

        /// <summary>
        /// 播放红外节目个数
        /// </summary>
        private int _playProgramNumber = 1;

        /// <summary>
        /// 节目优先阈值
        /// </summary>
        private int _timeThresholdBack = 60;

        /// <summary>
        /// 播放红外节目个数
        /// </summary>
        private int _playProgramNumberBack = 1;

        #endregion

        #endregion

        /// <summary>
        /// The initial selections and lists must be in place before the commands are bound. The
        /// render mode and compression state are not loaded here.
        /// </summary>
        public PlayControlViewModel()
        {
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            SelectedAnimationType = AnimationTypeList[0];
            IsChecked_FULL = true;
            IsChecked_LeftToRight = true;
            IsChecked_Amount = true;
            WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);
            SpliceModeList = BuildSpliceModeList();

            // Built once from the device model, so it does not change if the device is changed
            // later.
            ScreenString = (PlayControlService.Instance.DeviceModel.Width).ToString() +
                "*" + (PlayControlService.Instance.DeviceModel.Height).ToString();

            //初始化旋转方向的下拉选项
            RotationList = new ObservableCollection<string>() { "0°", "90°", "180°", "270°" };
            // Clears IsBusy 3 seconds after the timer is started. The timer stops itself on the
            // first tick, so it fires only once per start.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(3);
            _timer.Tick += (sender, a) =>
            {
                _timer.Stop();
                IsBusy = false;
            };

            LoadDataCommand = new RelayCommand(LoadData);
            SetDataCommand = new RelayCommand(SetData);

            RegisterLanguageChangedHandler(LanguageChanged);
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // Unsubscribe first so that loading the view more than once does not add the handler
            // twice.
            global::Base.MessageCenter.MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            global::Base.MessageCenter.MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage, false, DispatcherPriority.DataBind);
        }

        public override void OnUnLoad()
        {
            // 取消订阅消息
            global::Base.MessageCenter.MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            // The timer is stopped on unload so a pending tick does not clear IsBusy after the
            // view is gone.
            _timer.Stop();
            base.OnUnLoad();
        }

        private void LanguageChanged(object sender, LanguageType e)
        {
            // The list is rebuilt for the new language. The previous choice is matched again by
            // _selectedMvalue and falls back to the first entry if there is no match.
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            SelectedAnimationType = AnimationTypeList.FirstOrDefault(x => x.Mvalue == _selectedMvalue) ?? AnimationTypeList[0];
            WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);
            ButtonContent = ResourceDictionaryManager.GetResource(_buttonContentRecordKey);
            SetRenderModeDisplayMultiLanguage();
            SpliceModeList = BuildSpliceModeList();
            RaisePropertyChanged(nameof(SelectedSpliceModeItem));
        }

        #region 屏幕设置

        /// <summary>
        /// Every property change passes through here and recomputes which apply buttons are
        /// enabled. Each section is skipped while its loading flag is set, so values written in
        /// from the device do not count as user edits.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (!IsSingleLoading)
            {
                switch (e.PropertyName)
                {
                    case nameof(IsSingleOpen):
                    case nameof(SelectedAnimationType):
                    case nameof(FileMode):
                    case nameof(Duration):
                        // 检查用户修改后的值与基础值是否相同
                        if (LastStandAlonePlayManageInfo != null)
                        {
                            // The single-screen button is enabled only if some edited value
                            // differs from the last values read from the device. When nothing has
                            // been read yet, line 692 enables the button.
                            if (LastStandAlonePlayManageInfo.Enable != IsSingleOpen ||
                            LastStandAlonePlayManageInfo.Duration != Duration ||
                            LastStandAlonePlayManageInfo.FileMode != FileMode ||
                            LastStandAlonePlayManageInfo.InAnimation != SelectedAnimationType.Mvalue)
                            {
                                this.IsSingleBtnEnabled = true;
                            }
                            else
                            {
                                this.IsSingleBtnEnabled = false;
                            }
                        }
                        else
                        {
                            this.IsSingleBtnEnabled = true;
                        }
                        break;
                }
            }

            switch (e.PropertyName)
            {
                // The editable state of the multi-screen controls depends on the loading and
                // rotating flags. These are raised outside the IsMutiScreenLoading guard so they
                // also update during a load.
                case nameof(IsMutiScreenLoading):
                case nameof(IsMutiScreenBtnRotating):
                    RaisePropertyChanged(nameof(IsMutiScreenConfigEditable));
                    RaisePropertyChanged(nameof(IsSpliceModeComboEnabled));
                    break;
            }

            if (!IsMutiScreenLoading)
            {
                switch (e.PropertyName)
                {
                    case nameof(IsMutiScreenOpen):
                    case nameof(IsChecked_Amount):
                    case nameof(IsChecked_LeftToRight):
                    case nameof(IsChecked_RightToLeft):
                    case nameof(Amount):
                    case nameof(Width):
                    case nameof(IsChecked_Width):
                    case nameof(SelectedSpliceMode):
                    case nameof(IsLegacySplice):
                    case nameof(IsSpliceSlaveDevice):
                    case nameof(IsMutiScreenBtnRotating):
                        NotifyMutiScreenDisplayProperties();
                        break;
                }
            }

            if (!IsBaseLoading)
            {
                switch (e.PropertyName)
                {
                    case nameof(AudioValue):
                    case nameof(SyncPlay):
                    case nameof(SelectRotation):
                    case nameof(StartLOGOOpen):
                    case nameof(LogoImageName):
                    case nameof(LogoPresetImageName):

                        // No change only when every base value equals its device copy. A logo name
                        // equal to the default name counts as unchanged, whatever the device
                        // reports. If both logo objects are null, their Enable values compare as
                        // equal.
                        if (AudioValue == AudioValueBack &&
                            SyncPlay == SyncPlayBack &&
                            SelectRotation == SelectRotationBack &&
                           StartingUpLogo?.Enable == StartingUpLogoBack?.Enable &&
                           (DefaultlogoImageName == LogoImageName ||
                           LogoImageName == StartingUpLogoBack?.ImageName) &&
                           LogoPresetImageName == PresetImageLogoBack?.ImageName)
                        {
                            NLogHelper.LogDebug("基础设置未发生变化");
                            this.IsBaseBtnEnabled = false;
                        }
                        else
                        {
                            NLogHelper.LogDebug("基础设置发生变化");
                            this.IsBaseBtnEnabled = true;
                        }
                        break;
                }
            }

            if (!IsVirtualConnectionLoading)
            {
                switch (e.PropertyName)
                {
                    case nameof(IsVirtualConnection):
                    case nameof(TimeThreshold):
                    case nameof(PlayProgramNumber):
                        // 检查用户修改后的值与基础值是否相同
                        if (IsVirtualConnectionBack != IsVirtualConnection || TimeThresholdBack != TimeThreshold ||
                            PlayProgramNumberBack != PlayProgramNumber)
                        {
                            this.IsVirtualConnectionBtnEnabled = true;
                        }
                        else
                        {
                            this.IsVirtualConnectionBtnEnabled = false;
                        }
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// 设置开机LOGO
        /// </summary>
        private void SetIsBootAnimation()
        {
            // With no path selected, nothing changes. The busy state and StartingUpLogo are left
            // untouched.
            if (!string.IsNullOrEmpty(LogoImagePath))
            {
                NLogHelper.LogDebug("上传开机LOGO开始:");
                // 设备路径
                StartingUpLogo.ImagePath = Path.Combine(RemoteLogoImagePath, LogoImageName).Replace("\\", "/").Replace("\0", "");
                // All of StartingUpLogo is filled in before the existence check below. If the
                // local file is missing, the object keeps the new values, but nothing is sent and
                // the busy flags set next stay on.
                StartingUpLogo.ResolutionWidth = LogoImageWidth;
                StartingUpLogo.ResolutionHeight = LogoImageHeight;
                StartingUpLogo.ImageName = LogoImageName;
                StartingUpLogo.Enable = true;
                IsBaseBtnEnabled = false;
                IsBaseBtnRotating = true;
                // When the file is absent, neither callback runs, so no completion notification
                // and no result box appear.
                if (File.Exists(LogoImagePath))
                {
                    //推送设备开机图片
                    PlayControlService.Instance.SetFile(LogoImagePath, StartingUpLogo.ImagePath, (result) =>
                    {
                        // A null result counts the same as a failed upload.
                        if (result != null && result.IsSuccess)
                        {
                            NLogHelper.LogDebug("上传开机LOGO图片成功:");
                            // The logo is applied only after the file upload succeeds, because
                            // StartingUpLogo.ImagePath points at the device copy written by
                            // SetFile.
                            PlayControlService.Instance.SetStartingUpLogo(StartingUpLogo, (a) =>
                            {
                                IsBaseBtnRotating = false;
                                // A null reply counts as failure, so every later use of the reply
                                // goes through ?. to avoid a null dereference.
                                var isSuccess = a != null && a.IsSuccess;

                                // Tracking and the completion notice run for both outcomes, before
                                // the success branch and the failure branch split.
                                TrackPc(TerminalControlOperationType.ClickBootLogo, isSuccess, LogoImageName, a?.OriginalMessage ?? string.Empty);
                                NotifyPlaySettingsApplyCompleted(isSuccess, a?.OriginalMessage ?? string.Empty);

                                // The backup is updated only on success. Because of that, picking
                                // the same file name again after a failure still triggers a new
                                // upload in OnSelectPicture.
                                if (isSuccess)
                                {
                                    //备份信息保存
                                    StartingUpLogoBack = StartingUpLogo;
                                    NLogHelper.LogDebug("设置开机LOGO成功:");
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                                }
                                else
                                {
                                    NLogHelper.LogDebug("设置开机LOGO失败:");
                                    // The button is re-enabled only on the failure path. After a
                                    // success it stays disabled here, so anything that re-enables
                                    // it lies outside this method.
                                    IsBaseBtnEnabled = true;
                                    // A reply code of -1004 gets the timeout message; any other
                                    // failure, including a null reply, gets the generic error-code
                                    // message.
                                    if (a?.Code == -1004)
                                    {
                                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                    }
                                    else
                                    {
                                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                    }
                                }
                            });
                        }
                        else
                        {
                            NLogHelper.LogError("上传开机LOGO图片失败:");

                            // When the upload fails, the rotation stops but IsBaseBtnEnabled stays
                            // false, because line 48 cleared it and this branch never restores it.
                            IsBaseBtnRotating = false;
                            NotifyPlaySettingsApplyCompleted(false, result?.OriginalMessage ?? string.Empty);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Only the extension is checked, case-insensitively. For example "A.PNG" passes, while
        /// "a.jpeg" and a path with no extension return false.
        /// </summary>
        private bool IsImagePath(string imagePath)
        {
            var suffix = Path.GetExtension(imagePath).ToLowerInvariant();
            return suffix == ".jpg" || suffix == ".png";
        }

        /// <summary>
        /// 选择图片
        /// </summary>
        public ICommand SelectPicture => new DelegateCommand<object>(OnSelectPicture, (arg) => true);
        /// <summary>
        /// 选择图片
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectPicture(object obj)
        {
            // 创建文件对话框
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // The dialog filter below limits the choice to .jpg and .png, matching IsImagePath.
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false; // 禁止多选
            openFileDialog.Filter = "(*.jpg, *.png)|*.jpg;*.png"; // 设置文件过滤器
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                // Image.FromFile throws on a file that is not a readable image. The using block
                // releases that handle, while the preview is built from a separate Bitmap.
                using (var image = Image.FromFile(filePath))
                {
                    LogoImagePath = filePath;
                    LogoImageName = Path.GetFileName(filePath);
                    LogoImageHeight = image.Width;
                    LogoImageWidth = image.Height;
                    NLogHelper.LogDebug("选择图片成功:" + LogoImageName);
                    // The Bitmap created here is passed in and never disposed in this method.
                    LogoImage = ConvertBitmapToBitmapImage(new Bitmap(filePath));
                    // An upload starts on selection only when the device supports a boot
                    // animation, the name differs from the last applied logo, and the name is not
                    // the default logo name. Comparison is by file name only, so a changed file
                    // with the same name is not re-sent.
                    if (IsSupportBootAnimation)
                    {
                        if (LogoImageName != StartingUpLogoBack?.ImageName)
                        {
                            if (DefaultlogoImageName != LogoImageName)
                            {
                                SetIsBootAnimation();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bitmap转换BitmapImage方法
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            // The image is re-encoded to PNG in memory, so the BitmapImage does not depend on the
            // Bitmap or the source file afterwards.
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // The stream must be rewound after Save, otherwise BitmapImage would read from the
                // end and find no data.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // With OnLoad, the data is fully read during EndInit, which is why the stream can
                // be disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
        /// <summary>
        /// 选择预置图片
        /// </summary>
        public ICommand SelectPicturePreset => new DelegateCommand<object>(OnSelectPicturePreset, (arg) => true);
        /// <summary>
        /// 选择预置图片
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectPicturePreset(object obj)
        {
            // 创建文件对话框
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false; // 禁止多选
            openFileDialog.Filter = "(*.jpg, *.png)|*.jpg;*.png"; // 设置文件过滤器
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePic = openFileDialog.FileName;
                // The size limit applies only on the playlist path, when preset pictures are not
                // supported but backup and preset programs are.
                if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram)
                {
                    if (!string.IsNullOrEmpty(filePic))
                    {
                        // The limit is 1 * 1024 * 1024 = 1,048,576 bytes. A file of exactly that
                        // size is accepted.
                        if (FileManager.GetFileSizeByFilePath(filePic) > (1 * 1024 * 1024))
                        {
                            // The return inside this lambda only leaves the UI callback. The
                            // return below is what stops the method.
                            TaskAsyncHelper.ToUiDispatcher(() =>
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_PresetPictureError"), ResultType.Failed);
                                return;
                            });
                            NLogHelper.LogError("图片文件过大，请重新选择图片");
                            return;
                        }
                    }
                }
                // On the playlist path, the file is still opened as an image here, so an
                // unreadable file throws before any playlist is built.
                using (var image = Image.FromFile(filePic))
                {
                    LogoPresetImagePath = filePic;
                    LogoPresetImageName = Path.GetFileName(filePic);
                    LogoPresetImageExtension = Path.GetExtension(filePic);
                    LogoPresetImageHeight = image.Width;
                    LogoPresetImageWidth = image.Height;
                    NLogHelper.LogDebug("选择图片成功:" + LogoImageName);
                    LogoPresetImage = ConvertBitmapToBitmapImage(new Bitmap(filePic));
                    // Devices with direct preset support receive the file through SetPresetLOGO.
                    // Otherwise, when backup and preset programs are supported, it is published as
                    // a playlist. With neither, only the preview is updated.
                    if (IsSupportPresetPicture)
                    {
                        // Re-selecting the currently applied preset name skips the upload. Compare
                        // with line 134.
                        if (LogoPresetImageName != PresetImageLogoBack?.ImageName)
                        {
                            SetPresetLOGO();
                        }
                    }
                    else if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram)
                    {
                        // The path was just set from the dialog, so this check guards only against
                        // an empty file name.
                        if (!string.IsNullOrEmpty(LogoPresetImagePath))
                        {
                            //根据选择的图片生成计划表(异步)
                            ConfigurationPresetScreen(LogoPresetImagePath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 设置为预置开机画面
        /// </summary>
        private void ConfigurationPresetScreen(string mediaPath)
        {
            // The MD5 and size are read from the local file before publishing, so the file must
            // still exist at this point.
            FileInfo fileInfo = new FileInfo
            {
                Path = mediaPath,
                MD5 = FileManager.GetMD5WithFilePath(mediaPath),
                FileSize = FileManager.GetFileSizeByFilePath(mediaPath),
            };
            // The device file name is the MD5 plus the text after the last '.' in the path. For
            // example, MD5 "ab12" with "C:\p\logo.png" gives "ab12.png". A path with no dot would
            // append the whole path instead.
            var md5 = $"{fileInfo.MD5}.{mediaPath.Split('.').Last()}";

            // The playlist is one page with one zone covering 100% of the canvas, holding this
            // single image. The anonymous object's property names become the JSON keys, so
            // renaming them changes what the device receives.
            var playListModel = JsonConvert.SerializeObject(new
            {
                content = new[]
                   {
                          new
                          {
                              scheduleList = new[]
                              {
                                  new
                                  {
                                      startTime = "2023-03-11T00:00:00Z+08:00",
                                      endTime = "4012-1-1T24:00:00Z+08:00",
                                      isAllDay = false,
                                      cronList = new[] { "0 0 0 ? * 1,2,3,4,5,6,7" }
                                  }
                              },
                              page = new
                              {
                                  labelList = Array.Empty<string>(),
                                  zoneList = new[]
                                  {
                                      new
                                      {
                                          size = new
                                          {
                                              x = "0%",
                                              y = "0%",
                                              width = "100%",
                                              height = "100%"
                                          },
                                          zoneConfig = new
                                          {
                                              zone = new[]
                                              {
                                                  new
                                                  {
                                                      size = new
                                                      {
                                                          x = "0%",
                                                          y = "0%",
                                                          width = "100%",
                                                          height = "100%"
                                                      },
                                                      audioVolume = new { min = 0, max = 1000 },
                                                      brightness = new { min = 0, max = 0 },
                                                      canvasOptions = new
                                                      {
                                                          canImport = new
                                                          {
                                                              channel = 4,
                                                              flipChannel = true
                                                          },
                                                          fillColor = "#FF008000",
                                                          mediaFit = 1,
                                                          outlineColor = "#FFFF0000",
                                                          outlineSize = 0,
                                                          padding = 0,
                                                          photoBackground = new
                                                          {
                                                              duration = 60,
                                                              direction = "CLOCK_WISE",
                                                              enablePhotoBackground = false,
                                                              maxfps = "10",
                                                              enableDynamiculMode = false
                                                          },
                                                          subtitleOptions = new
                                                          {
                                                              color = "ORDER",
                                                              data = Array.Empty<string>()
                                                          }
                                                      },
                                                      elementList = Array.Empty<string>(),
                                                      height = 36195,
                                                      mediaPath = mediaPath,
                                                      playMode = 1,
                                                      thumbnail = md5,
                                                      url = md5,
                                                      snapshotSyncing = false,
                                                      subtitleEnable = "PICTURE",
                                                      targetPlayTimes = 10,
                                                      type = 1,
                                                      version = 0,
                                                      controlId = "a9066309-240c-4a66-ac58-f76f9e4dbfa2"
                                                  }
                                              }
                                          }
                                      }
                                  },
                                  updateVersion = Array.Empty<string>(),
                                  zoneName = "页面1",
                                  zoneVersion = 0,
                                  zoneId = "7f3c1921-8252-4dd7-9beb-f75b320c2295"
                              },
                              loopType = "预置场景",
                              signEnable = false,
                              solutionType = 0,
                              signPolicy = 1,
                              updated = 0,
                              uuid = "bbc1fb87-09d9-4997-9dc8-5fd7269e0575"
                          }
                      },
                uuid = "5a8355f5-e2c3-4e29-af03-a0dad0ecb479",
                canvasWidth = 512d,
                canvasHeight = 512d,
                excludeInfos = "",
                name = "新建节目20230311163611",
                playMode = "ORDER",
                repeatPattern = 0
            });
            // Publishing runs off the UI thread. The result is marshalled back with ToUiDispatcher
            // before any UI state is touched.
            TaskAsyncHelper.RunAsync(() => 
            {
                //组建下发节目单数据
                string playlistjson = playListModel;
                //设备sn
                string deviceSn = PlayControlService.Instance.DeviceModel.Sn;
                //下发进度
                ProgressCallback callback = (taskStatus, progress) =>
                {
                    //可返回节目下发状态和进度值
                    NLogHelper.LogDebug("预置图片下发中");
                };
                //开始下发
                Brireria.Core.Program.Publish.Publish.PublishPlaylist(playlistjson, deviceSn, null, callback, (ResultData<string> resultData) =>
                {
                    // The result callback may arrive on a worker thread, so the result box and the
                    // notification are posted to the UI dispatcher.
                    TaskAsyncHelper.ToUiDispatcher(() =>
                              {
                                  // resultData is dereferenced here without a null check, even
                                  // though the failure branch uses ?.
                                  if (resultData.IsSuccess)
                                  {
                                      NLogHelper.LogDebug("PublishTaskExecutor TaskId=执行【成功】。");

                                      ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                                      NotifyPlaySettingsApplyCompleted(true);
                                  }
                                  else
                                  {
                                      NLogHelper.LogDebug("PublishTaskExecutor TaskId=执行【失败】。");
                                      // -1004 maps to the timeout message, the same way as in the
                                      // logo paths.
                                      NotifyPlaySettingsApplyCompleted(false, resultData?.OriginalMessage ?? string.Empty);
                                      //错误提示
                                      if (resultData?.Code == -1004)
                                      {
                                          ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                      }
                                      else
                                      {
                                          ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                      }
                                  }
                                  return;
                              });
                }, SolutionType.OwnSolution);
            });
        }

        /// <summary>
        /// 设置预置图片
        /// </summary>
        private void SetPresetLOGO()
        {
            NLogHelper.LogDebug("上传预置图片开始:");

            // 设备路径
            PresetImageLogo.ImagePath = Path.Combine(RemoteLogoPresetImagePath, LogoPresetImageName).Replace("\\", "/").Replace("\0", "");
            // As with the startup logo, PresetImageLogo is fully updated and the buttons are
            // locked before the local file is confirmed to exist.
            PresetImageLogo.ImageWidth = LogoPresetImageWidth;
            PresetImageLogo.ImageHeight = LogoPresetImageHeight;
            PresetImageLogo.ImageName = LogoPresetImageName;
            PresetImageLogo.ImageEnable = true;
            IsBaseBtnEnabled = false;
            IsBaseBtnRotating = true;
            if (File.Exists(LogoPresetImagePath))
            {
                // 上传图片保存路径
                PlayControlService.Instance.SetFile(LogoPresetImagePath, PresetImageLogo.ImagePath, (result) =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        NLogHelper.LogDebug("上传预置图片成功:");
                        // The preset is applied only after the image is on the device at
                        // PresetImageLogo.ImagePath.
                        PlayControlService.Instance.SetPresetImage(PresetImageLogo, (a) =>
                        {
                            IsBaseBtnRotating = false;
                            var isSuccess = a != null && a.IsSuccess;

                            TrackPc(TerminalControlOperationType.ClickPresetImage, isSuccess, LogoPresetImageName, a?.OriginalMessage ?? string.Empty);
                            NotifyPlaySettingsApplyCompleted(isSuccess, a?.OriginalMessage ?? string.Empty);

                            // PresetImageLogoBack now references the same object as
                            // PresetImageLogo, not a copy, so later edits to one are seen through
                            // the other.
                            if (isSuccess)
                            {
                                //备份信息保存
                                PresetImageLogoBack = PresetImageLogo;
                                NLogHelper.LogDebug("设置预置图片成功:");
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                            }
                            else
                            {
                                NLogHelper.LogDebug("设置预置图片失败:");
                                // The button is re-enabled only after a failed apply. A failed
                                // upload leaves it disabled.
                                IsBaseBtnEnabled = true;
                                if (a?.Code == -1004)
                                {
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                }
                                else
                                {
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                }
                            }
                        });
                    }
                    else
                    {
                        NLogHelper.LogError("上传预置图片失败:");
                        IsBaseBtnRotating = false;
                        NotifyPlaySettingsApplyCompleted(false, result?.OriginalMessage ?? string.Empty);
                    }
                });
            }
        }
        /// <summary>
        /// 获取预置LOGO设置
        /// </summary>
        private void GetPresetLOGO()
        {
            // The loading and error state is reset before the request, and IsBaseLoading is
            // cleared at the end of the callback for both outcomes.
            IsBaseLoading = true;
            IsBaseError = false;
            BaseErrorMsg = "";
            PlayControlService.Instance.GetPresetImage((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug("获取预置图片接口成功:图片路径：" + result?.Data?.ImagePath);
                    // Both fields share one instance, so the path rewrite below also changes the
                    // backup.
                    PresetImageLogoBack = PresetImageLogo = result.Data;
                    // Every "/mnt" in the path is removed. For example, "/mnt/sdcard/a.png"
                    // becomes "/sdcard/a.png".
                    PresetImageLogo.ImagePath = PresetImageLogo.ImagePath.Replace("/mnt", "");
                    // A leading separator is ensured, so "sdcard/a.png" becomes "/sdcard/a.png".
                    if (!PresetImageLogo.ImagePath.StartsWith("/") && !PresetImageLogo.ImagePath.StartsWith("\\"))
                    {
                        PresetImageLogo.ImagePath = "/" + PresetImageLogo.ImagePath;
                    }
                    // The screenshot download is asynchronous, and IsBaseLoading may already be
                    // false before it completes.
                    PlayControlService.Instance?.GetScreenShotStreamAsync(PresetImageLogo.ImagePath, (b) =>
                    {
                        if (b != null)
                        {
                            NLogHelper.LogDebug("预置图片下载成功");
                            BitmapImage bitmap = new BitmapImage();
                            // OnLoad decodes everything during EndInit, so the MemoryStream can be
                            // disposed right after.
                            using (var ms = new MemoryStream(b))
                            {
                                bitmap.BeginInit();
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.StreamSource = ms;
                                bitmap.EndInit();
                            }
                            LogoPresetImage = bitmap;
                            // When the device reports no image name, the last segment of the path
                            // is used instead.
                            LogoPresetImageName = PresetImageLogo.ImageName ?? Path.GetFileName(PresetImageLogo.ImagePath);
                            // The local path points into the boot preset folder. It only names
                            // where the file would be and does not write the downloaded bytes
                            // there.
                            LogoPresetImagePath = Path.Combine(CommonFolderHelper.BootPresetPicPath, LogoPresetImageName);
                        }
                        else
                        {
                            NLogHelper.LogError("预置图片下载失败");
                            // A failed download clears the preview and the name, which makes the
                            // next selection differ from the current one.
                            LogoPresetImage = null;
                            LogoPresetImageName = "";
                            LogoPresetImagePath = "";
                        }
                    });
                }
                else
                {
                    NLogHelper.LogDebug("获取预置图片接口失败:");
                    // On failure, PresetImageLogo is replaced with an empty object, while
                    // PresetImageLogoBack keeps its previous value.
                    PresetImageLogo = new PresetImage();
                    IsBaseError = true;
                    if (result?.Code == -1004)
                    {
                        BaseErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                    }
                    else
                    {
                        BaseErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                    }
                }
                IsBaseLoading = false;
                return;
            });
        }
        /// <summary>
        /// 显示预置画面
        /// </summary>
        public ICommand TestPreset => new DelegateCommand<object>(OnTestPreset, (arg) => true);

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        #region base

        /// <summary>
        /// Guarded by IsBusy so repeated clicks are ignored. IsBusy is set here but not cleared in
        /// this method.
        /// </summary>
        public void OnTestPreset(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // Before testing, the pending preset image is pushed to the device. A failure here is
            // only logged, and the test still goes ahead.
            try
            {
                // The two branches are mutually exclusive on IsSupportPresetPicture. The
                // preset-screen path is used only when preset pictures are unsupported but backup
                // and preset programs are supported.
                if (IsSupportPresetPicture
                 && LogoPresetImageName != PresetImageLogoBack?.ImageName)
                {
                    SetPresetLOGO();
                }

                if (!IsSupportPresetPicture
                 && IsSupportBackupsAndPresetProgram
                 && !string.IsNullOrEmpty(LogoPresetImagePath))
                {
                    ConfigurationPresetScreen(LogoPresetImagePath);
                }
            }
            catch (Exception e)
            {
                NLogHelper.LogError($"测试前下发预置图片失败:{e.Message}");
            }
            
            // Each call flips IsTesting, so the same command starts and stops the test. The flag
            // flips before the device confirms, and a failed result does not revert it.
            this.IsTesting = !IsTesting;
            NLogHelper.LogDebug("测试预置图片开始:" + this.IsTesting.ToString());
            PlayControlService.Instance.TestPresetImage(this.IsTesting, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    NLogHelper.LogDebug($"测试预置图片失败:");
                    return;
                }

                NLogHelper.LogDebug($"测试预置图片成功:");
            });
            _timer.Start();
        }
        /// <summary>
        /// 加载基础信息
        /// </summary>
        public ICommand LoadBase
        {
            get
            {
                return new DelegateCommand<object>(OnLoadBase, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// 读取基础设置中设备支持的项：音量、同步播放、预置画面。先写回读副本再写当前值，
        /// 这样读回本身不会点亮应用按钮。
        /// </summary>
        private void LoadBaseInfo()
        {
            if (IsSupportVolume)
            {
                PlayControlService.Instance.GetVolume(result =>
                {
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        AudioValueBack = result.Data.Ratio;
                        AudioValue = result.Data.Ratio;
                    }
                });
            }
            if (IsSupportSyncPlay)
            {
                PlayControlService.Instance.GetSyncPlay(result =>
                {
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        SyncPlayBack = result.Data.enable;
                        SyncPlay = result.Data.enable;
                    }
                });
            }
            if (IsSupportRotation)
            {
                PlayControlService.Instance.ReadRotation(result =>
                {
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        // The device reports degrees; RotationList holds 0°/90°/180°/270°.
                        SelectRotationBack = result.Data.RotationValue / 90 % 4;
                        SelectRotation = SelectRotationBack;
                    }
                });
            }
            if (IsSupportPresetPicture)
            {
                GetPresetLOGO();
            }
        }

        public void OnLoadBase(object obj)
        {
            LoadBaseInfo();
        }

        /// <summary>
        /// 基础应用
        /// </summary>
        public ICommand ApplyBase
        {
            get
            {
                return new DelegateCommand<object>(OnApplyBase, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// The batch is started before any setter runs. If it reports nothing to apply, the method
        /// returns without sending anything.
        /// </summary>
        public void OnApplyBase(object obj)
        {
            BeginPlaySettingsApplyBatch();
            if (_playSettingsApplyRemaining == 0)
            {
                return;
            }

            // Each setting is sent only when the feature is supported and the value differs from
            // the last read value, so unchanged settings are not resent.
            if (IsSupportVolume && AudioValue != AudioValueBack)
            {
                SetAudioValue(AudioValue);
            }

            if (IsSupportSyncPlay && SyncPlay != SyncPlayBack)
            {
                SetSyncPlay();
            }

            if (IsSupportRotation && SelectRotation != SelectRotationBack)
            {
                SetRotation();
            }

            if (IsSupportPresetPicture
                && LogoPresetImageName != PresetImageLogoBack?.ImageName)
            {
                SetPresetLOGO();
            }

            if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram &&
                !string.IsNullOrEmpty(LogoPresetImagePath))
            {
                ConfigurationPresetScreen(LogoPresetImagePath);
            }
            // The boot animation is sent only when the chosen logo differs from both the device's
            // current one and the default logo.
            if (IsSupportBootAnimation && (LogoImageName != StartingUpLogoBack?.ImageName) &&
                DefaultlogoImageName != LogoImageName)
            {
                SetIsBootAnimation();
            }
        }
        /// <summary>
        /// 改变旋转
        /// </summary>
        public ICommand ChangeRotation
        {
            get
            {
                return new DelegateCommand<object>(OnChangeRotation, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Choosing the rotation already on the device only clears the indicator. Any other choice
        /// is applied at once, without waiting for ApplyBase.
        /// </summary>
        public void OnChangeRotation(object obj)
        {
            if (SelectRotation == SelectRotationBack)
            {
                SelectRotationImage = false;
            }
            else
            {
                SelectRotationImage = true;
                SetRotation();
            }
        }

        /// <summary>
        /// 应用同步播放
        /// </summary>
        public ICommand ApplySyncPlay
        {
            get
            {
                return new DelegateCommand<object>(OnApplySyncPlay, arg =>
                {
                    return true;
                });
            }
        }

        public void OnApplySyncPlay(object obj)
        {
            SetSyncPlay();
        }

        /// <summary>
        /// 改变音量
        /// </summary>
        public ICommand ValueChangeCommand
        {
            get
            {
                return new DelegateCommand<object>(OnValueChangeCommand, arg =>
                {
                    return true;
                });
            }
        }

        public void OnValueChangeCommand(object obj)
        {
            SetAudio((int)AudioValue);
        }

        /// <summary>
        /// 基础应用中的音量：成功后该值成为新的回读值
        /// </summary>
        private void SetAudioValue(double audioValue)
        {
            PlayControlService.Instance.SetVolume((int)audioValue, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                TrackPc(TerminalControlOperationType.Volume, isSuccess, ((int)audioValue).ToString(), result?.OriginalMessage ?? string.Empty);
                NotifyPlaySettingsApplyCompleted(isSuccess, result?.OriginalMessage ?? string.Empty);
                ApplyBaseResult(isSuccess, result?.Code, () => AudioValueBack = audioValue);
            });
        }

        /// <summary>
        /// 拖动音量条时立即下发，不经过基础应用
        /// </summary>
        private void SetAudio(int audioValue)
        {
            PlayControlService.Instance.SetVolume(audioValue, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                TrackPc(TerminalControlOperationType.Volume, isSuccess, audioValue.ToString(), result?.OriginalMessage ?? string.Empty);
                ApplyBaseResult(isSuccess, result?.Code, () => AudioValueBack = audioValue);
            });
        }

        private void SetSyncPlay()
        {
            bool syncPlay = SyncPlay;
            PlayControlService.Instance.SetSyncPlay(syncPlay, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                NotifyPlaySettingsApplyCompleted(isSuccess, result?.OriginalMessage ?? string.Empty);
                ApplyBaseResult(isSuccess, result?.Code, () => SyncPlayBack = syncPlay);
            });
        }

        /// <summary>
        /// RotationList 的序号 0..3 对应 0°/90°/180°/270°
        /// </summary>
        private void SetRotation()
        {
            int rotation = SelectRotation;
            PlayControlService.Instance.SetRotation(rotation * 90, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                TrackPc(TerminalControlOperationType.ClickProgramRotate, isSuccess, RotationList?.ElementAtOrDefault(rotation) ?? string.Empty, result?.OriginalMessage ?? string.Empty);
                NotifyPlaySettingsApplyCompleted(isSuccess, result?.OriginalMessage ?? string.Empty);
                ApplyBaseResult(isSuccess, result?.Code, () =>
                {
                    SelectRotationBack = rotation;
                    SelectRotationImage = false;
                });
            });
        }

        /// <summary>
        /// 基础设置单项的结果：成功时更新回读值，失败时提示（超时与其他错误分开）
        /// </summary>
        private static void ApplyBaseResult(bool isSuccess, int? code, Action onSuccess)
        {
            if (isSuccess)
            {
                onSuccess();
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(code == -1004 ? "ScreenCtl_SetErrorTimeout" : "ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
        }

        #endregion

        #region single

        public bool IsSingleLoading
        {
            get => _IsSingleLoading;
            set => SetProperty(ref _IsSingleLoading, value);
        }

        public
            string SingleErrorMsg
        {
            get => _singleErrorMsg;
            set { SetProperty(ref _singleErrorMsg, value); }
        }

        public bool IsSingleError
        {
            get => _isSingleError;
            set => SetProperty(ref _isSingleError, value);
        }

        public bool IsSingleBtnRotating
        {
            get => _isSingleBtnRotating;
            set => SetProperty(ref _isSingleBtnRotating, value);
        }

        public bool IsSingleBtnEnabled
        {
            get => _isSingleBtnEnabled;
            set => SetProperty(ref _isSingleBtnEnabled, value);
        }

        public ObservableCollection<MemberValue> AnimationTypeList
        {
            get => animationTypeList;
            set => SetProperty(ref animationTypeList, value);
        }

        /// <summary>
        /// The setter only records Mvalue for a non-null item. A null value still reaches
        /// SetProperty.
        /// </summary>
        public MemberValue SelectedAnimationType
        {
            get => selectedAnimationType;
            set
            {
                if (null != value && _selectedMvalue != value.Mvalue)
                {
                    _selectedMvalue = value.Mvalue;
                }

                SetProperty(ref selectedAnimationType, value);
            }
        }

        public bool IsChecked_FULL
        {
            get => _isChecked_FULL;
            set => SetProperty(ref _isChecked_FULL, value);
        }

        public bool IsChecked_ORIGINAL_RATIO
        {
            get => _isChecked_ORIGINAL_RATIO;
            set => SetProperty(ref _isChecked_ORIGINAL_RATIO, value);
        }

        public string FileMode
        {
            get => _fileMode;
            set => SetProperty(ref _fileMode, value);
        }

        public bool IsSingleOpen
        {
            get => _isSingleOpen;
            set => SetProperty(ref _isSingleOpen, value);
        }

        /// <summary>
        /// Values of zero or less are stored as 1, so Duration is never below 1.
        /// </summary>
        public long Duration
        {
            get => _duration;
            set
            {
                if (value <= 0)
                {
                    value = 1;
                }
                SetProperty(ref _duration, value);
            }
        }

        public StandAlonePlayManageInfo LastStandAlonePlayManageInfo
        {
            get => _lastStandAlonePlayManageInfo;
            set => SetProperty(ref _lastStandAlonePlayManageInfo, value);
        }

        public void LoadSingleInfo(bool trackReadPlayConfig = false)
        {
            IsSingleLoading = true;
            IsSingleError = false;
            SingleErrorMsg = "";

            PlayControlService.Instance.GetStandAlonePlayInfo(info =>
            {
                // 放到后台线程执行，无返回也是后台线程执行
                Task.Factory.StartNew(() =>
                {
                    bool success = info is { IsSuccess: true };
                    if (trackReadPlayConfig)
                    {
                        TrackPc(TerminalControlOperationType.ReadPlayConfig, success, "",
                            info?.OriginalMessage ?? string.Empty);
                    }

                    if (success)
                    {
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            NLogHelper.LogDebug("获取单机播放成功:");
                            var SPManageInfo = info.Data;
                            if (null != SPManageInfo)
                            {
                                LastStandAlonePlayManageInfo = SPManageInfo;
                                IsSingleOpen = SPManageInfo.Enable;
                                Duration = SPManageInfo.Duration;
                                FileMode = SPManageInfo.FileMode;
                                // Any FileMode other than "FULL", including null, selects the
                                // original-ratio option.
                                if (FileMode == "FULL")
                                {
                                    IsChecked_FULL = true;
                                    IsChecked_ORIGINAL_RATIO = false;
                                }
                                else
                                {
                                    IsChecked_FULL = false;
                                    IsChecked_ORIGINAL_RATIO = true;
                                }

                                // First throws if no entry in AnimationTypeList matches the
                                // device's InAnimation value, and the rest of this delegate would
                                // then not run.
                                SelectedAnimationType =
                                    AnimationTypeList.First(p => p.Mvalue == SPManageInfo?.InAnimation);
                            }

                            if (null == SPManageInfo)
                            {
                                IsSingleOpen = false;
                                Duration = 10 *
                                           1000;
                            }

                            // A device duration of zero or less would only be raised to 1 by the
                            // Duration setter, so it is replaced with 10 * 1000 here. This is the
                            // same default used when no data is returned.
                            if (null != SPManageInfo && SPManageInfo.Duration <= 0)
                            {
                                Duration = 10 * 1000;
                            }
                        });
                    }
                    else
                    {
                        // These error properties and the loading flags below are set from the
                        // background task, not through the dispatcher. Only the success branch
                        // uses Dispatcher.Invoke.
                        NLogHelper.LogDebug("获取单机播放失败");
                        IsSingleError = true;
                        // A code of -1004 is shown as "no response"; every other failure,
                        // including a null result, is shown as a response error.
                        if (info?.Code == -1004)
                        {
                            SingleErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                        }
                        else
                        {
                            SingleErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                        }
                    }

                    IsSingleLoading = false;
                    // The apply button stays disabled after every load, whether it succeeded or
                    // failed, until the user edits a value.
                    IsSingleBtnEnabled = false;
                });
            });
        }

        public ICommand ChangeFileMode
        {
            get
            {
                return new DelegateCommand<object>(OnChangeFileMode, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Only IsChecked_FULL is read; the unchecked state always maps to "ORIGINAL_RATIO".
        /// </summary>
        public void OnChangeFileMode(object obj)
        {
            if (IsChecked_FULL)
            {
                FileMode = "FULL";
            }
            else
            {
                FileMode = "ORIGINAL_RATIO";
            }
        }

        //加载单机刷新
        public ICommand LoadSingle
        {
            get
            {
                return new DelegateCommand<object>(OnLoadSingle, arg =>
                {
                    return true;
                });
            }
        }

        public void OnLoadSingle(object obj)
        {
            LoadSingleInfo(true);
        }

        //应用
        public ICommand ApplySingle
        {
            get
            {
                return new DelegateCommand<object>(OnApplySingle, arg =>
                {
                    return true;
                });
            }
        }

        public void OnApplySingle(object obj)
        {
            // SelectedAnimationType must be set before applying, because its Mvalue is read
            // without a null check.
            var config = new StandAlonePlayManageInfo
            {
                Enable = IsSingleOpen,
                Duration = Duration,
                FileMode = FileMode,
                InAnimation = SelectedAnimationType.Mvalue
            };
            IsSingleBtnEnabled = false;
            IsSingleBtnRotating = true;

            PlayControlService.Instance.SetStandAlonePlayInfo(config, info =>
            {
                // 放到后台线程执行，无返回也是后台线程执行
                Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        IsSingleBtnRotating = false;
                        
                        // 埋点
                        TerminalControlOperationType target = IsSingleOpen ? TerminalControlOperationType.EnableUsbSimpleProgram : TerminalControlOperationType.DisableUsbSimpleProgram;
                        bool isSuccess = info is { IsSuccess: true };
                        TrackPc(target, isSuccess, "", info?.OriginalMessage ?? string.Empty);
                        // 编辑
                        TrackPc(TerminalControlOperationType.InputPlaySettings, isSuccess,
                            BuildInputPlaySettingsTrackingValue(), info?.OriginalMessage ?? string.Empty);

                        // The sent config becomes the new baseline only on success. On failure the
                        // button is re-enabled so the user can retry with the same values.
                        if (info is { IsSuccess: true })
                        {
                            LastStandAlonePlayManageInfo = config;
                            NLogHelper.LogDebug("设置单机播放成功:");
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Debug_UsbPlaySetSuccessTip"),
                                ResultType.Success, 3, null, null);
                        }
                        else
                        {
                            IsSingleBtnEnabled = true;
                            NLogHelper.LogDebug("设置单机播放失败");
                            if (info?.Code == -1004)
                            {
                                ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"),
                                    ResultType.Error, 3, null,
                                    null);
                            }
                            else
                            {
                                ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"),
                                    ResultType.Error, 3, null,
                                    null);
                            }
                        }
                    });
                });
            });
        }

        #endregion

        #region mutil

        public bool IsMutiScreenLoading
        {
            get => _ismutiScreenLoading;
            set => SetProperty(ref _ismutiScreenLoading, value);
        }

        public
            string MutiScreenErrorMsg
        {
            get => _mutiScreenErrorMsg;
            set { SetProperty(ref _mutiScreenErrorMsg, value); }
        }

        public bool IsMutiScreenError
        {
            get => _isMutiScreenError;
            set => SetProperty(ref _isMutiScreenError, value);
        }

        public bool IsMutiScreenBtnRotating
        {
            get => _isMutiScreenBtnRotating;
            set => SetProperty(ref _isMutiScreenBtnRotating, value);
        }

        public bool IsMutiScreenBtnEnabled
        {
            get => _isMutiScreenBtnEnabled;
            set => SetProperty(ref _isMutiScreenBtnEnabled, value);
        }

        public bool IsChecked_LeftToRight
        {
            get => _isChecked_LeftToRight;
            set => SetProperty(ref _isChecked_LeftToRight, value);
        }

        public bool IsChecked_RightToLeft
        {
            get => _isChecked_RightToLeft;
            set => SetProperty(ref _isChecked_RightToLeft, value);
        }

        public bool IsChecked_Amount
        {
            get => _isChecked_Amount;
            set => SetProperty(ref _isChecked_Amount, value);
        }

        public bool IsChecked_Width
        {
            get => _isChecked_Width;
            set => SetProperty(ref _isChecked_Width, value);
        }

        public int MutiScreenMinWidth
        {
            get => _mutiScreenMinWidth;
            set => SetProperty(ref _mutiScreenMinWidth, value);
        }

        public int MutiScreenMaxWidth
        {
            get => _mutiScreenMaxWidth;
            set => SetProperty(ref _mutiScreenMaxWidth, value);
        }

        public int MaxAmount
        {
            get => _maxAmount;
            set => SetProperty(ref _maxAmount, value);
        }

        /// <summary>
        /// Amount is kept at 1 or more. Zero and negative values are stored as 1.
        /// </summary>
        public int Amount
        {
            get => _amount;
            set
            {
                if (value <= 1)
                {
                    value = 1;
                }
                SetProperty(ref _amount, value);
            }
        }

        public int Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        public string WidthStringTips
        {
            get => _widthStringTips;
            set => SetProperty(ref _widthStringTips, value);
        }

        /// <summary>
        /// true：走旧 GetAutoSpliceInfo（布尔多屏）；false：MonitorMode 矩阵拼接，界面显示下拉框。
        /// </summary>
        public bool IsLegacySplice
        {
            get => _isLegacySplice;
            set => SetProperty(ref _isLegacySplice, value);
        }

        /// <summary>从机设备：新协议下下拉框只读。</summary>
        public bool IsSpliceSlaveDevice
        {
            get => _isSpliceSlaveDevice;
            set => SetProperty(ref _isSpliceSlaveDevice, value);
        }

        public ObservableCollection<MemberValue> SpliceModeList
        {
            get => _spliceModeList;
            set => SetProperty(ref _spliceModeList, value);
        }

        /// <summary>
        /// SelectedSpliceModeItem is derived from this value, so its change notification is raised
        /// only when the stored mode actually changes.
        /// </summary>
        public int SelectedSpliceMode
        {
            get => _selectedSpliceMode;
            set
            {
                if (SetProperty(ref _selectedSpliceMode, value))
                {
                    RaisePropertyChanged(nameof(SelectedSpliceModeItem));
                }
            }
        }

        /// <summary>
        /// A null selection from the combo box is ignored, so the current mode is kept.
        /// </summary>
        public MemberValue SelectedSpliceModeItem
        {
            get => SpliceModeList?.FirstOrDefault(x => x.Mvalue == SelectedSpliceMode);
            set
            {
                if (value == null)
                {
                    return;
                }

                SelectedSpliceMode = value.Mvalue;
            }
        }

        /// <summary>
        /// The new-protocol config panel appears only for mode value 1, which is the first entry in
        /// BuildSpliceModeList.
        /// </summary>
        public bool IsNewSpliceConfigPanelVisible => !IsLegacySplice && SelectedSpliceMode == 1;

        public bool IsLegacySpliceConfigPanelVisible => IsLegacySplice && IsMutiScreenOpen;

        public bool IsMutiScreenConfigEditable => !IsSpliceSlaveDevice && !IsMutiScreenLoading && !IsMutiScreenBtnRotating;

        public bool IsSpliceModeComboEnabled => !IsLegacySplice && !IsSpliceSlaveDevice && !IsMutiScreenLoading && !IsMutiScreenBtnRotating;

        /// <summary>
        /// List values are 1, 2 and 0, which is not in display order. The selection is matched by
        /// Mvalue, never by index.
        /// </summary>
        private static ObservableCollection<MemberValue> BuildSpliceModeList()
        {
            return new ObservableCollection<MemberValue>
            {
                new()
                {
                    Member = ResourceDictionaryManager.GetResource("PlayControl_SpliceMode_Auto"),
                    Mvalue = 1
                },
                new()
                {
                    Member = ResourceDictionaryManager.GetResource("PlayControl_SpliceMode_Adaptive"),
                    Mvalue = 2
                },
                new()
                {
                    Member = ResourceDictionaryManager.GetResource("PlayControl_SpliceMode_Close"),
                    Mvalue = 0
                }
            };
        }

        /// <summary>
        /// The radio state is encoded as 0 or 1: Direction is 0 for left-to-right, otherwise 1, and
        /// Mode is 0 when splicing by amount, otherwise 1.
        /// </summary>
        private AutoSpliceUiState CollectAutoSpliceUiState()
        {
            return new AutoSpliceUiState
            {
                IsLegacy = IsLegacySplice,
                Enable = IsMutiScreenOpen,
                SelectedSpliceMode = SelectedSpliceMode,
                Direction = !IsChecked_LeftToRight ? 1 : 0,
                Mode = !IsChecked_Amount ? 1 : 0,
                Amount = Amount,
                Width = Width,
                ScreenWidth = ScreenWidth,
                MaxAmount = MaxAmount,
                MinScreenWidth = MutiScreenMinWidth,
                MaxScreenWidth = MutiScreenMaxWidth
            };
        }

        private void ApplyMutiScreenWidthLimitsFromDevice(AutoSpliceManageInfo manageInfo)
        {
            var (minWidth, maxWidth) = PlayControlService.Instance.ResolveAutoSpliceWidthLimits(manageInfo);
            MutiScreenMinWidth = minWidth;
            MutiScreenMaxWidth = maxWidth;
        }

        /// <summary>
        /// Assumes MutiScreenMinWidth is not greater than MutiScreenMaxWidth. If it were, the
        /// minimum check wins and the minimum is returned.
        /// </summary>
        private int ClampMutiScreenWidth(int value)
        {
            if (value < MutiScreenMinWidth)
            {
                return MutiScreenMinWidth;
            }

            if (value > MutiScreenMaxWidth)
            {
                return MutiScreenMaxWidth;
            }

            return value;
        }

        /// <summary>
        /// The four display properties are computed and have no setters that notify, so they must
        /// be raised by hand after any state they read changes.
        /// </summary>
        private void NotifyMutiScreenDisplayProperties()
        {
            RaisePropertyChanged(nameof(IsNewSpliceConfigPanelVisible));
            RaisePropertyChanged(nameof(IsLegacySpliceConfigPanelVisible));
            RaisePropertyChanged(nameof(IsMutiScreenConfigEditable));
            RaisePropertyChanged(nameof(IsSpliceModeComboEnabled));
            RefreshMutiScreenApplyButtonEnabled();
        }

        /// <summary>
        /// 多屏拼接「应用」：新协议且本机为从机时不可改配置；否则与读取结果无变化则不可下发。
        /// </summary>
        private void RefreshMutiScreenApplyButtonEnabled()
        {
            if (IsMutiScreenLoading)
            {
                return;
            }

            if (!IsLegacySplice && IsSpliceSlaveDevice)
            {
                IsMutiScreenBtnEnabled = false;

                return;
            }

            // With no baseline read from the device, the button is enabled so a configuration can
            // still be sent.
            if (LastAutoSpliceManageInfo == null)
            {
                IsMutiScreenBtnEnabled = true;

                return;
            }

            IsMutiScreenBtnEnabled =
                PlayControlService.Instance.IsAutoSpliceDirty(LastAutoSpliceManageInfo, CollectAutoSpliceUiState());
        }

        /// <summary>
        /// 是否开启多屏拼接
        /// </summary>
        public bool IsMutiScreenOpen
        {
            get => _isMutiScreenOpen;
            set => SetProperty(ref _isMutiScreenOpen, value);
        }

        public AutoSpliceManageInfo LastAutoSpliceManageInfo
        {
            get => _lastAutoSpliceManageInfo;
            set => SetProperty(ref _lastAutoSpliceManageInfo, value);
        }

        public ICommand ChangeConnectMode
        {
            get
            {
                return new DelegateCommand<object>(OnChangeConnectMode, arg =>
                {
                    return true;
                });
            }
        }

        public void OnChangeConnectMode(object obj)
        {
        }

        //加载
        public ICommand LoadMutiScreen
        {
            get
            {
                return new DelegateCommand<object>(OnLoadMutiScreen, arg =>
                {
                    return true;
                });
            }
        }

        public void OnLoadMutiScreen(object obj)
        {
            LoadMutiScreenInfo();
        }

        /// <summary>
        /// Caps the splice count by both the device width limit and the reported maximum.
        /// ScreenWidth is treated as 1 when not positive, so the division never hits zero. A
        /// missing or non-positive interface maximum falls back to 8. Example: MutiScreenMaxWidth
        /// 7680, ScreenWidth 1920, interface max 3 gives fromWidth 4 and a result of 3. The result
        /// is never below 1.
        /// </summary>
        private int CalculateMutiScreenMaxAmount(int? interfaceMaxAmount)
        {
            int screenW = ScreenWidth <= 0 ? 1 : ScreenWidth;
            int fromWidth = MutiScreenMaxWidth / screenW;
            fromWidth = fromWidth < 1 ? 1 : fromWidth;
            // Uses the property pattern "is > 0", which is false for null, so a null maximum takes
            // the fallback of 8 without a separate null check.
            int interfaceV = interfaceMaxAmount is > 0 ? interfaceMaxAmount.Value : 8;
            int n = fromWidth < interfaceV ? fromWidth : interfaceV;
            return n < 1 ? 1 : n;
        }

        #endregion

        /// <summary>
        /// 字幕设置
        /// </summary>
        public bool IsTextBoxLoading
        {
            get
            {
                return _IsTextBoxLoading;
            }
            set
            {
                SetProperty(ref this._IsTextBoxLoading, value, true);
            }
        }
        public string TextBoxErrorMsg
        {
            get
            {
                return _TextBoxErrorMsg;
            }
            set
            {
                SetProperty(ref this._TextBoxErrorMsg, value, true);
            }
        }
        public bool IsTextBoxError
        {
            get
            {
                return _isTextBoxError;
            }
            set
            {
                SetProperty(ref this._isTextBoxError, value, true);
            }
        }
        public bool IsTextBoxBtnRotating
        {
            get
            {
                return _isTextBoxBtnRotating;
            }
            set
            {
                SetProperty(ref this._isTextBoxBtnRotating, value, true);
            }
        }
        public bool IsTextBoxBtnEnabled
        {
            get
            {
                return _isTextBoxBtnEnabled;
            }
            set
            {
                SetProperty(ref this._isTextBoxBtnEnabled, value, true);
            }
        }
        public bool IsSuportTextBox
        {
            get
            {
                return _isSuportTextBox;
            }
            set
            {
                SetProperty(ref this._isSuportTextBox, value, true);
            }
        }
        public bool IsTextAntiAliasing
        {
            get
            {
                return _isTextAntiAliasing;
            }
            set
            {
                SetProperty(ref this._isTextAntiAliasing, value, true);                
            }
        }
        public bool IsTextAdaptation
        {
            get
            {
                return _isTextAdaptation;
            }
            set
            {
                SetProperty(ref this._isTextAdaptation, value, true);
            }
        }
        public bool IsStreamingPlayback
        {
            get
            {
                return _isStreamingPlayback;
            }
            set
            {
                SetProperty(ref this._isStreamingPlayback, value, true);
            }
        }
        public ICommand LoadTextBox
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnLoadTextBox(arg), (arg) => true);
            }
        }

        public void OnLoadTextBox(object obj)
        {
            this.IsTextBoxLoading = true;
            this.IsTextBoxError = false;
            this.TextBoxErrorMsg = "";
            // The error flag and message are cleared before the request, so a stale error from an
            // earlier load is not shown next to fresh data.
            PartialUpdateService.Instance.GetTextBoxInfo((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    TextBoxInfo textbox = result.Data;
                    if (textbox != null)
                    {
                        this.IsTextAntiAliasing = textbox.IsTextAntiAliasing;
                        this.IsTextAdaptation = textbox.IsTextAdaptation;
                        this.IsStreamingPlayback = textbox.IsStreamingPlayback;
                    }
                    else
                    {
                        this.IsTextBoxError = true;
                    }
                }
                else
                {
                    this.IsTextBoxError = true;
                }

                // Loading is cleared on success and on failure alike. The apply button starts
                // disabled because the checkboxes have only just been filled from the device.
                this.IsTextBoxLoading = false;
                this.IsTextBoxBtnEnabled = false;
            });
        }
        public ICommand ApplyTextBox
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnApplyTextBox(arg), (arg) => true);
            }
        }

        /// <summary>
        /// This sends only the three checkbox values. The button state is not changed here, and the
        /// loaded values are not kept as a baseline.
        /// </summary>
        public void OnApplyTextBox(object obj)
        {
            TextBoxInfo textbox = new TextBoxInfo();
            textbox.IsTextAntiAliasing = this.IsTextAntiAliasing;
            textbox.IsTextAdaptation = this.IsTextAdaptation;
            textbox.IsStreamingPlayback = this.IsStreamingPlayback;
            PartialUpdateService.Instance.SetTextBoxInfo(textbox, (result) =>
            {
                var success = result != null && result.IsSuccess;
                // The outcome is tracked before the result is shown, and a null result is recorded
                // as a failure with an empty message.
                TrackPc(TerminalControlOperationType.InputPlaySettings, success, "", result?.OriginalMessage ?? string.Empty);
                // The pending play-settings counter is reset whatever the result, so a failed
                // write does not leave it waiting.
                _playSettingsApplyRemaining = 0;
                if (result != null && result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Error);
                }
            });
        }
        #region 虚拟连接相关
        public bool IsVirtualConnectionLoading
        {
            get
            {
                return _IsVirtualConnectionLoading;
            }
            set
            {
                SetProperty(ref this._IsVirtualConnectionLoading, value, true);
            }
        }

        public string VirtualConnectionErrorMsg
        {
            get
            {
                return _VirtualConnectionErrorMsg;
            }
            set
            {
                SetProperty(ref this._VirtualConnectionErrorMsg, value, true);
            }
        }

        public bool IsVirtualConnectionError
        {
            get
            {
                return _isVirtualConnectionError;
            }
            set
            {
                SetProperty(ref this._isVirtualConnectionError, value, true);
            }
        }

        public bool IsVirtualConnectionBtnRotating
        {
            get
            {
                return _isVirtualConnectionBtnRotating;
            }
            set
            {
                SetProperty(ref this._isVirtualConnectionBtnRotating, value, true);
            }
        }

        public bool IsVirtualConnectionBtnEnabled
        {
            get
            {
                return _isVirtualConnectionBtnEnabled;
            }
            set
            {
                SetProperty(ref this._isVirtualConnectionBtnEnabled, value, true);
            }
        }

        public bool IsSuportVirtualConnection
        {
            get
            {
                return _isSuportVirtualConnection;
            }
            set
            {
                SetProperty(ref this._isSuportVirtualConnection, value, true);
            }
        }

        public bool IsVirtualConnection
        {
            get
            {
                return _isVirtualConnection;
            }
            set
            {
                SetProperty(ref this._isVirtualConnection, value, true);
            }
        }

        public int TimeThreshold
        {
            get
            {
                return _timeThreshold;
            }
            set
            {
                SetProperty(ref this._timeThreshold, value, true);
            }
        }

        public int PlayProgramNumber
        {
            get
            {
                return _playProgramNumber;
            }
            set
            {
                SetProperty(ref this._playProgramNumber, value, true);
            }
        }

        public bool IsVirtualConnectionBack
        {
            get
            {
                return _isVirtualConnectionBack;
            }
            set
            {
                SetProperty(ref this._isVirtualConnectionBack, value, true);
            }
        }

        public int TimeThresholdBack
        {
            get
            {
                return _timeThresholdBack;
            }
            set
            {
                SetProperty(ref this._timeThresholdBack, value, true);
            }
        }

        public int PlayProgramNumberBack
        {
            get
            {
                return _playProgramNumberBack;
            }
            set
            {
                SetProperty(ref this._playProgramNumberBack, value, true);
            }
        }

        public ICommand LoadVirtualConnection
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnLoadVirtualConnection(arg), (arg) => true);
            }
        }

        public void OnLoadVirtualConnection(object obj)
        {
            this.IsVirtualConnectionLoading = true;
            this.IsVirtualConnectionError = false;
            this.VirtualConnectionErrorMsg = "";
            PartialUpdateService.Instance.GetVirtualConnection((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    VirtualConnection connection = result.Data;
                    if (connection != null)
                    {
                        // Loaded values go both to the edited property and to its "Back" copy. The
                        // Back copies keep the last state known to be on the device, so edits can
                        // be compared against them or rolled back to them.
                        this.IsVirtualConnection = this.IsVirtualConnectionBack = connection.IsVirtualConnection;
                        // A device threshold below 60 is raised to 60 before display, so the panel
                        // never shows less than 60. For example, 30 becomes 60 and 90 stays 90.
                        this.TimeThreshold = this.TimeThresholdBack = connection.TimeThreshold < 60 ? 60 : connection.TimeThreshold;
                        // A program number of zero or below is shown as 1, so the field always
                        // holds a positive value.
                        this.PlayProgramNumber = this.PlayProgramNumberBack = connection.PlayProgramNumber > 0 ? connection.PlayProgramNumber : 1;
                    }
                    else
                    {
                        this.IsVirtualConnectionError = true;
                    }
                }
                else
                {
                    this.IsVirtualConnectionError = true;
                }

                // Loading ends on every path, including failure and a null payload. The apply
                // button is then disabled because the fields now match what was just read.
                this.IsVirtualConnectionLoading = false;
                this.IsVirtualConnectionBtnEnabled = false;
            });
        }

        public ICommand ApplyVirtualConnection
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnApplyVirtualConnection(arg), (arg) => true);
            }
        }

        public void OnApplyVirtualConnection(object obj)
        {
            VirtualConnection connection = new VirtualConnection();
            connection.IsVirtualConnection = this.IsVirtualConnection;
            connection.TimeThreshold = this.TimeThreshold;
            connection.PlayProgramNumber = this.PlayProgramNumber;
            // The button is disabled and the spinner started before the request, so a second click
            // cannot send another write while one is in flight.
            this.IsVirtualConnectionBtnEnabled = false;
            this.IsVirtualConnectionBtnRotating = true;
            PartialUpdateService.Instance.SetVirtualConnection(connection, (result) =>
            {
                this.IsVirtualConnectionBtnRotating = false;
                if (result != null && result.IsSuccess)
                {
                    // The Back copies are updated only after the device confirms the write. On
                    // failure they keep the last device state, and the button is re-enabled so the
                    // user can retry.
                    this.IsVirtualConnectionBack = this.IsVirtualConnection;
                    this.TimeThresholdBack = this.TimeThreshold;
                    this.PlayProgramNumberBack = this.PlayProgramNumber;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_VirtualConnectionSetSuccessTip"), ResultType.Success);
                }
                else
                {
                    this.IsVirtualConnectionBtnEnabled = true;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Error);
                }
            });
        }
        #endregion

        #region 断网图片自定义
        /// <summary>
        /// 是否支持断网图片自定义
        /// </summary>
        public bool IsSupportCustomizeImage
        {
            get { return _customizeImage; }
            set { SetProperty(ref _customizeImage, value, true); }
        }

        public bool HasCustomizeImage
        {
            get { return _hasCustomizeImage; }
            set { SetProperty(ref _hasCustomizeImage, value, true); }
        }

        public BitmapImage CustomizeImageBitMap
        {
            get { return _customizeImageBitMap; }
            set { SetProperty(ref _customizeImageBitMap, value, true); }
        }

        public bool IsOffLineButtonVisible
        {
            get { return _isOffLineButtonVisible; }
            set { SetProperty(ref _isOffLineButtonVisible, value, true, nameof(IsOffLineButtonVisible)); }
        }
        /// <summary>
        /// 断网删除事件
        /// </summary>
        public ICommand OfflineDeletePictureCmd
        {
            get { return new DelegateCommand<object>(OnOfflineDeletePictureCmd, arg => true); }
        }
        /// <summary>
        /// The delete runs only when the device reports support for a custom picture. Otherwise it
        /// is just logged, with no message to the user.
        /// </summary>
        public void OnOfflineDeletePictureCmd(object obj)
        {
            if (IsSupportCustomizeImage)
            {
                NLogHelper.LogDebug("断网图片删除，开始");
                PlayControlService.Instance.GetOffLineImageInfo(rst =>
                {
                    if (rst != null && rst.IsSuccess)
                    {
                        var fileList = rst.Data;
                        if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                        {
                            // Only an entry whose type is Picture counts. Other custom offline
                            // files in the list are ignored, and if no Picture entry exists the
                            // delete is reported as failed.
                            if (fileList.customFileList.Any(x => x.fileType == (int)OfflineFileType.Picture))
                            {
                                NLogHelper.LogDebug("断网图片删除，获取断网图片信息存在");
                                // When several Picture entries exist, only the first one is
                                // deleted.
                                var path = fileList.customFileList.First(x => x.fileType == (int)OfflineFileType.Picture).filePath;
                                if (!string.IsNullOrEmpty(path))
                                {
                                    NLogHelper.LogDebug("断网图片删除，获取断网图片路径成功【" + path + "】");
                                    PlayControlService.Instance.DeleteOffLineImage(path, Res =>
                                    {
                                        if (Res != null && Res.IsSuccess)
                                        {
                                            NLogHelper.LogDebug("断网图片删除，【成功】" + path);
                                            // The callback may run off the UI thread, so the
                                            // result box is marshalled to the dispatcher.
                                            Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelSucess"), ResultType.Success));
                                            // The local image state is cleared only after the
                                            // device confirms the delete. On failure the current
                                            // preview stays.
                                            this.HasCustomizeImage = false;
                                            this.CustomizeImageBitMap = null;
                                        }
                                        else
                                        {
                                            NLogHelper.LogDebug("断网图片删除，【失败】" + path);
                                            Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelError"), ResultType.Error));
                                        }
                                    });
                                }
                                else
                                {
                                    NLogHelper.LogDebug("断网图片删除，设备路径为空");
                                    Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelError"), ResultType.Error));
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug("断网图片删除，图片信息不存在");
                                Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelError"), ResultType.Error));
                            }
                        }
                        else
                        {
                            NLogHelper.LogDebug("断网图片删除，图片信息不存在");
                            Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelError"), ResultType.Error));
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug("断网图片删除，获取断网图片信息失败");
                        Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelError"), ResultType.Error));
                    }
                });
            }
            else
            {
                NLogHelper.LogDebug("断网图片删除，能力集不支持");
            }
        }
        public ICommand OfflinePictureCmd
        {
            get { return new DelegateCommand<object>(OnOfflinePictureCmd, arg => true); }
        }
        #endregion
        #region 单机播放-多屏拼接
        public void LoadMutiScreenInfo()
        {
            this.IsMutiScreenLoading = true;
            this.IsMutiScreenError = false;
            this.MutiScreenErrorMsg = "";

            PlayControlService.Instance.GetAutoSpliceInfo((info) =>
            {
                // The whole update runs on the UI thread, because it sets many bound properties
                // and reads ScreenWidth.
                UiDispatcherHelper.Invoke(() =>
                {
                    if (info != null && info.IsSuccess)
                    {
                        NLogHelper.LogDebug("获取多屏拼接成功:");
                        var autoSplice = info.Data;
                        if (autoSplice != null)
                        {
                            // The raw device object is kept so the later apply can build its
                            // request from it instead of from defaults.
                            this.LastAutoSpliceManageInfo = autoSplice;
                            var playControlService = PlayControlService.Instance;
                            // Legacy and newer splice protocols keep on/off in different fields.
                            // Legacy uses Enable, while newer devices use a splice mode that is
                            // normalized first.
                            this.IsLegacySplice = playControlService.IsAutoSpliceLegacyProtocol(autoSplice);
                            this.IsSpliceSlaveDevice = playControlService.IsAutoSpliceSlaveDevice(autoSplice);
                            if (this.IsLegacySplice)
                            {
                                this.IsMutiScreenOpen = autoSplice.Enable;
                            }
                            else
                            {
                                this.SelectedSpliceMode = playControlService.NormalizeAutoSpliceMode(autoSplice.SpliceMode);
                            }

                            this.IsChecked_LeftToRight = (autoSplice.Info.Direction == 0);
                            this.IsChecked_RightToLeft = (autoSplice.Info.Direction == 1);
                            this.IsChecked_Amount = (autoSplice.Info.Mode == 0);
                            this.IsChecked_Width = (autoSplice.Info.Mode == 1);
                            ApplyMutiScreenWidthLimitsFromDevice(autoSplice);

                            var maxNum = autoSplice.Info.SpliceHdmiConfig?.AutospliceHdmiConfig?.MaxNum;
                            this.MaxAmount = CalculateMutiScreenMaxAmount(maxNum);
                            this.WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);

                            // A screen width of zero or below is treated as 1 to avoid division by
                            // zero.
                            int screenW = this.ScreenWidth > 0 ? this.ScreenWidth : 1;
                            // The screen count comes from total length divided by screen width,
                            // using integer division, then clamped to the range 1 to MaxAmount.
                            // For example, a length of 5760 at width 1920 gives 3, and 1000 at
                            // width 1920 gives 0, which becomes 1.
                            Amount = autoSplice.Info.TotalLength / screenW;
                            Amount = Amount < 1 ? 1 : Amount;
                            Amount = Amount > this.MaxAmount ? this.MaxAmount : Amount;
                            Width = ClampMutiScreenWidth(autoSplice.Info.TotalLength);
                        }
                        else
                        {
                            // A successful reply with no data is only logged. The error flag stays
                            // false, so no error is shown.
                            NLogHelper.LogDebug("获取多屏拼接返回对象为空");
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug("获取单机播放失败");
                        this.IsMutiScreenError = true;
                        // Code -1004 is shown as "no response", and any other failure as a
                        // response error.
                        if (info?.Code == -1004)
                        {
                            this.MutiScreenErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                        }
                        else
                        {
                            this.MutiScreenErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                        }
                    }

                    // Loading is cleared and display-dependent properties are refreshed on every
                    // path.
                    this.IsMutiScreenLoading = false;
                    NotifyMutiScreenDisplayProperties();
                }, DispatcherPriority.Normal);

            });

        }
        public ICommand ApplyMutiScreen
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnApplyMutiScreen(arg), (arg) => true);
            }
        }

        public void OnApplyMutiScreen(object obj)
        {
            // Amount and Width are clamped to the device limits before the request is built, so
            // out-of-range user input is never sent.
            if (Amount > MaxAmount)
            {
                this.Amount = this.MaxAmount;
            }
            this.Width = ClampMutiScreenWidth(this.Width);

            var manageInfo = PlayControlService.Instance.BuildAutoSpliceSetRequest(
                LastAutoSpliceManageInfo,
                CollectAutoSpliceUiState());

            this.IsMutiScreenBtnEnabled = false;
            this.IsMutiScreenBtnRotating = true;
            PlayControlService.Instance.SetAutoSpliceInfo(manageInfo, (info) =>
            {
                // The callback is moved to a worker thread and then back to the dispatcher with a
                // blocking Invoke, so the UI work runs on the UI thread.
                Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.IsMutiScreenBtnRotating = false;
                        var success = info != null && info.IsSuccess;
                        // The open/close event depends on the protocol. Legacy uses the Enable
                        // checkbox, and newer devices treat mode 0 as closed and any other mode as
                        // open.
                        TrackPc(IsLegacySplice ? (IsMutiScreenOpen ? TerminalControlOperationType.EnableMultiScreenSplice : TerminalControlOperationType.DisableMultiScreenSplice) : (SelectedSpliceMode == 0 ? TerminalControlOperationType.DisableMultiScreenSplice : TerminalControlOperationType.EnableMultiScreenSplice), success, "", info?.OriginalMessage ?? string.Empty);
                        TrackPc(TerminalControlOperationType.InputPlaySettings, success, BuildInputPlaySettingsTrackingValue(), info?.OriginalMessage ?? string.Empty);


                        if (success)
                        {
                            // IsMasterDevice is copied from the previous device snapshot because
                            // the built request may not carry it. The request then becomes the new
                            // baseline for later applies.
                            manageInfo.IsMasterDevice = LastAutoSpliceManageInfo?.IsMasterDevice;
                            LastAutoSpliceManageInfo = manageInfo;
                            NLogHelper.LogDebug("设置多屏拼接成功:");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_MutiScreenSetSuccessTip"), ResultType.Success);
                            RefreshMutiScreenApplyButtonEnabled();
                            return;
                        }

                        // The button state is refreshed on both paths, after the spinner is
                        // stopped.
                        RefreshMutiScreenApplyButtonEnabled();
                        NLogHelper.LogDebug("设置多屏拼接失败");
                        if (info?.Code == -1004)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Error);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Error);
                        }
                    });
                });
            });
        }
        #endregion

        /// <summary>
        /// 下发断网图片命令
        /// 1、选择图片
        /// 2、验证图片
        /// 3、获取远程存储路径
        /// 4、下发到设备
        /// </summary>
        /// <param name="obj"></param>
        public void OnOfflinePictureCmd(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickOfflineImage, PlayControlService.Instance.DeviceModel);
            // Picking and upload run in order: choose a file, check it is at most 1920×1080, copy
            // it into the boot preset folder, then ask the device for an upload path and send it.
            System.Windows.Forms.OpenFileDialog openfile = new System.Windows.Forms.OpenFileDialog();
            openfile.RestoreDirectory = true;
            openfile.Filter = "PICTURE |*.jpg;*.jpeg;*.png;*.bmp";
            if (openfile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (ValidateImage(openfile.FileName))
                {
                    NLogHelper.LogDebug("断网图片上传，xiafale");
                    string fileName = Path.GetFileName(openfile.FileName);
                    string targetPath = Path.Combine(CommonFolderHelper.BootPresetPicPath, fileName);
                    // An earlier copy with the same file name is deleted first, so the copy below
                    // never meets an existing target; the local file name is also the name sent to
                    // the device.
                    if (File.Exists(targetPath))
                    {
                        NLogHelper.LogDebug("断网图片上传，本地存在图片，删除后复制");
                        File.Delete(targetPath);
                    }
                    FileManager.CopyFile(openfile.FileName, targetPath);
                    NLogHelper.LogDebug($"断网图片上传，本地路径：{targetPath}");
                    // The path passed on is the local copy, not the picked file, so the size
                    // reported to the device and the bytes sent both come from the copy.
                    SetOfflineImageRemotePath(targetPath);
                }
            }
            else
            {
                NLogHelper.LogDebug("自定义断网图片，用户取消");
            }
        }

        /// <summary>
        /// 验证图片合法性
        /// </summary>
        /// <param name="filePath"></param>
        private bool ValidateImage(string filePath)
        {
            // Returns false on any failure to read the file as an image as well as on oversize, so
            // a corrupt or unsupported file never reaches the copy step.
            try
            {
                BitmapImage image = FileManager.GetImage(filePath);
                // The check is per side, not per pixel count: 1080×1920 fails because its height
                // exceeds 1080, while 1920×1080 and anything smaller pass.
                if (image.Width > 1920 || image.Height > 1080)
                {
                    // The result box is shown through the dispatcher so this check can also run
                    // off the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("TX_OfflinePictureError"),
                            ResultType.Error);
                    });
                    return false;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("设置失败，请选择其他文件", ex);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("TX_OfflinePictureControlError"),
                        ResultType.Error);
                });
                return false;
            }

            return true;
        }
        /// <summary>
        /// 启动作为删除过了后的，在进图片文件刷新的时候，如果存在就需要回读断网图片和数据
        /// </summary>
        private void GetOfflineImage()
        {
            // Old state is cleared before the read-back starts, so if the device has no picture,
            // or any step fails, the screen shows no custom image rather than a stale one.
            if (IsSupportCustomizeImage)
            {
                HasCustomizeImage = false;
                CustomizeImageBitMap = null;
                NLogHelper.LogDebug("断网图片回读，开始");
                PlayControlService.Instance.GetOffLineImageInfo((rst) =>
                {
                    if (rst != null && rst.IsSuccess)
                    {
                        // For NVR devices the read-back stops here, after the clear above, so no
                        // custom picture is shown for them.
                        if (PlayControlService.Instance.DeviceModel.DeviceType == DeviceType.NVR)
                            return;
                        FileList fileList = rst.Data;
                        if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                        {
                            // Only entries with fileType 1 are treated as the offline picture;
                            // when several match, the first one is used.
                            if (fileList.customFileList.Any(x => x.fileType == 1))
                            {
                                //断网图片
                                string remoteFullPath = fileList.customFileList.First(x => x.fileType == 1).filePath;
                                NLogHelper.LogDebug($"断网图片回读，路径成功:{remoteFullPath}");
                                if (!string.IsNullOrEmpty(remoteFullPath))
                                {
                                    string fileName = Path.GetFileName(remoteFullPath);
                                    // The download lands in the same local folder and under the
                                    // same file name as an upload, so it overwrites a local copy
                                    // of the same name.
                                    string currentFullPath = Path.Combine(CommonFolderHelper.BootPresetPicPath, fileName);
                                    NLogHelper.LogDebug("断网图片回读，开始下载");
                                    PlayControlService.Instance.GetFile(currentFullPath, remoteFullPath,
                                        (result) =>
                                        {
                                            if (result != null && result.IsSuccess)
                                            {
                                                NLogHelper.LogDebug("断网图片回读，下载断网图片成功");

                                                // The flag is set before the bitmap finishes loading
                                                // in the background, so for a moment it can be true
                                                // while the image is still null.
                                                HasCustomizeImage = true;
                                                LoadImageAsync(currentFullPath);
                                            }
                                        });
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"断网图片回读，路径为空：");
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"断网图片回读，断网图片不存在");
                            }
                        }
                        else
                        {
                            NLogHelper.LogDebug($"断网图片回读，断网图片不存在");
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug($"断网图片回读，回读失败");
                    }
                });
            }
            else
            {
                NLogHelper.LogDebug($"断网图片能力集不支持");
            }
        }
        /// <summary>
        /// 传输断网图片
        /// </summary>
        /// <param name="currentFullPath"></param>
        private void SetOfflineImageRemotePath(string currentFullPath)
        {
            if (IsSupportCustomizeImage)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(currentFullPath);
                // The length is cast to int for the device request; files over int.MaxValue bytes
                // would wrap, although the pixel limit above keeps normal pictures far below that.
                long size = fileInfo.Length;
                NLogHelper.LogDebug("断网图片下发，大小：" + size);
                PlayControlService.Instance.GetOffLineImagePath((int)size,
                    (rst) =>
                    {
                        if (rst != null && rst.IsSuccess)
                        {
                            FileList fileList = rst.Data;
                            if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                            {
                                if (fileList.customFileList.Any(x => x.fileType == 1))
                                {
                                    NLogHelper.LogDebug("断网图片下发，远端路径存在");
                                    //断网图片
                                    string remotePath = fileList.customFileList
                                        .First(x => x.fileType == 1).uploadPath;
                                    // For NVR devices the path the device returns is ignored and
                                    // the local path is used as the remote folder instead.
                                    if (PlayControlService.Instance.DeviceModel.DeviceType == DeviceType.NVR)
                                    {
                                        remotePath = currentFullPath;
                                    }

                                    if (!string.IsNullOrEmpty(remotePath))
                                    {
                                        NLogHelper.LogDebug("断网图片下发，远端路径成功：" + remotePath);
                                        string fileName = Path.GetFileName(currentFullPath);
                                        // The remote name joins folder and file with "/" rather
                                        // than Path.Combine, because the device path uses forward
                                        // slashes; the folder must not already end in "/".
                                        string remoteFullPath = remotePath + "/" + fileName;
                                        NLogHelper.LogDebug("断网图片下发，远端全路径：" + remoteFullPath);
                                        PlayControlService.Instance.SetFile(currentFullPath, remoteFullPath,
                                            (result) =>
                                            {
                                                var isOk = result != null && result.IsSuccess;
                                                // The tracking call carries the result, the local
                                                // path and the device message, which is empty when
                                                // there is no result.
                                                TrackPc(TerminalControlOperationType.ClickOfflineImage,
                                                    isOk,
                                                    currentFullPath,
                                                    result?.OriginalMessage ?? "");
                                                if (isOk)
                                                {
                                                    NLogHelper.LogDebug("断网图片下发，成功:" + remoteFullPath);
                                                    HasCustomizeImage = true;
                                                    LoadImageAsync(currentFullPath);
                                                    // InvokeAsync is used here so the device callback is
                                                    // not blocked while the result box is shown.
                                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        ResultBox.Instance.ShowResult(
                                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetSucess"),
                                                            ResultType.Correct);
                                                    });
                                                }
                                                else
                                                {
                                                    // This branch covers any failed SetFile result, not
                                                    // only an empty path; the state is cleared the same
                                                    // way as in the other failure branches.
                                                    NLogHelper.LogDebug("断网图片下发，路径为空");
                                                    HasCustomizeImage = false;
                                                    CustomizeImageBitMap = null;
                                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        ResultBox.Instance.ShowResult(
                                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                                            ResultType.Error);
                                                    });
                                                }
                                            });
                                    }
                                    else
                                    {
                                        NLogHelper.LogDebug($"断网图片下发，路径为空");
                                        HasCustomizeImage = false;
                                        CustomizeImageBitMap = null;
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            ResultBox.Instance.ShowResult(
                                                ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                                ResultType.Error);
                                        });
                                    }
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"断网图片下发，路径失败");
                                    HasCustomizeImage = false;
                                    CustomizeImageBitMap = null;
                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                            ResultType.Error);
                                    });
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"断网图片下发，路径失败");
                                HasCustomizeImage = false;
                                CustomizeImageBitMap = null;
                                Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                        ResultType.Error);
                                });
                            }
                        }
                        else
                        {
                            NLogHelper.LogDebug($"断网图片下发，路径失败");
                            HasCustomizeImage = false;
                            CustomizeImageBitMap = null;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                    ResultType.Error);
                            });
                        }
                    });
            }
            else
            {
                NLogHelper.LogDebug($"断网图片下发，能力集不支持");
            }
        }
        private void LoadImageAsync(string currentFullPath)
        {
            NLogHelper.LogDebug($"断网图片加载:{currentFullPath}");
            Task.Run(() =>
            {
                try
                {
                    if (File.Exists(currentFullPath))
                    {
                        // CacheOption OnLoad reads the whole stream during EndInit, so the file
                        // stream can be closed when the using block ends and the file is not kept
                        // locked.
                        using (var fileStream = new FileStream(currentFullPath, System.IO.FileMode.Open, FileAccess.Read))
                        {
                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = fileStream;
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.EndInit();
                            bitmapImage.Freeze(); // 必须Freeze以便跨线程使用

                            // 切回UI线程更新属性
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CustomizeImageBitMap = bitmapImage;
                            });
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug($"断网图片回读，文件不存在：{currentFullPath}");
                    }
                }
                catch (Exception ex)
                {
                    // Load errors are only logged; CustomizeImageBitMap keeps whatever value it
                    // had.
                    NLogHelper.LogWarn($"加载图片时出错: {ex.Message}");
                }
            });
        }
        /// <summary>
        /// 设置渲染模式显示的多语言
        /// </summary>
        private void SetRenderModeDisplayMultiLanguage()
        {
            foreach (var VARIABLE in RenderModeList)
            {
                // Only Mvalue 0 and 1 get translated names; any other value keeps its current
                // Member text.
                VARIABLE.Member = VARIABLE.Mvalue switch
                {
                    0 => ResourceDictionaryManager.GetResource("ScreenCtl_OpenGL"),
                    1 => ResourceDictionaryManager.GetResource("ScreenCtl_SurfaceView"),
                    _ => VARIABLE.Member
                };
            }

            // The backing field is set directly and the selection is matched again by Mvalue, so
            // the bound item keeps the same mode after the names change, and the change is raised
            // once.
            _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == SelectedRenderMode?.Mvalue);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedRenderMode)));
        }
    }
}
