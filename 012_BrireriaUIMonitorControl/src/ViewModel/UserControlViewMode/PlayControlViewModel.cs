/*
 * Backs a device play-control panel: LoadData takes the current device from
 * PlayControlService.Instance, sets the screen size, decides from the device's config which
 * sections it supports (standalone play, multi-screen splicing, traffic monitoring, base settings,
 * render mode) and starts reading their values. SetData walks the same sections and sends a
 * section only when its edited values differ from the read-back copies (the "Back" values,
 * LastStandAlonePlayManageInfo, LastAutoSpliceManageInfo), or when no read-back exists yet. Device
 * calls reply through callbacks. A successful reply writes the sent value into the read-back copy,
 * so the pending-change checks turn false again. Base-setting applies can be grouped into a batch:
 * BeginPlaySettingsApplyBatch sets a counter, each reply goes through
 * NotifyPlaySettingsApplyCompleted, and a single PlaySettings tracking event is recorded once
 * every reply has succeeded or as soon as one fails.
 */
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
using Brireria.UI.Common.Enum;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : Base.Uitls.Models.LifecycleViewModelBase
    {
        /// <summary>
        /// Number of base-setting replies still awaited in the current apply batch. Zero or below
        /// means no batch is open, and NotifyPlaySettingsApplyCompleted then ignores any reply that
        /// arrives.
        /// </summary>
        private int _playSettingsApplyRemaining;
        private const int DefaultAutoSpliceMaxAmount = 8;

        /// <summary>
        /// Reads PlayControlService.Instance.DeviceModel at the moment of the call, so a tracked
        /// action is attributed to whichever device is current when the callback runs, not when the
        /// request was sent.
        /// </summary>
        private static void TrackPc(TerminalControlOperationType op, bool success, string value = "", string reason = "")
        {
            MonitorControlTrackingUtil.TrackDeviceAction(op, PlayControlService.Instance.DeviceModel, success, value, reason);
        }

        /// <summary>
        /// Builds the JSON tracking payload describing the standalone-play and splice settings as
        /// they stand in the UI.
        /// </summary>
        private string BuildInputPlaySettingsTrackingValue()
        {
            string screenMode = FileMode == "FULL" ? "全屏铺满" : "保持纵横比";
            // Duration is in milliseconds; a non-positive value becomes 00:00:00. For example,
            // 90000 gives 00:01:30. The hh specifier shows only the hours part of the span, so
            // whole days are not shown.
            string loopTime = TimeSpan.FromMilliseconds(Duration <= 0 ? 0 : Duration).ToString(@"hh\:mm\:ss");
            string spliceMode = IsChecked_LeftToRight ? "从左向右" : "从右向左";
            string spliceMethod = IsChecked_Amount ? "按数量" : "按宽度";
            // In amount mode this is the chosen count. In width mode it is how many screens the
            // splice width spans, using integer division with a floor of 1. For example, Width
            // 3840 with ScreenWidth 1920 gives 2, and Width 1000 gives 0, which is raised to 1. A
            // non-positive ScreenWidth yields 1 directly instead of dividing by zero.
            string spliceValue = IsChecked_Amount
                ? Amount.ToString()
                : Math.Max(1, ScreenWidth <= 0 ? 1 : Width / ScreenWidth).ToString();

            // The nested anonymous objects become the JSON keys playSettings and spliceSettings,
            // and each inner key takes its name from the local or the expression. Each switch is
            // written as one of two fixed labels.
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
        /// True as soon as any supported base item differs from its read-back copy. When
        /// PresetImageLogoBack or StartingUpLogoBack is null, the ?. yields null, so any non-null
        /// name counts as a change. A boot logo named DefaultlogoImageName never counts as pending.
        /// When preset pictures are unsupported but backup/preset programs are, any non-empty
        /// chosen path counts as pending.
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
        /// Repeats the conditions of HasBasePendingChanges one by one. The two preset branches
        /// exclude each other through IsSupportPresetPicture, so the result is above zero exactly
        /// when that method returns true. For example, a changed volume and a changed rotation give
        /// 2, which is the number of replies an apply batch then waits for.
        /// </summary>
        private int CountBasePendingOperations()
        {
            int n = 0;
            if (IsSupportVolume && AudioValue != AudioValueBack) n++;
            if (IsSupportSyncPlay && SyncPlay != SyncPlayBack) n++;
            if (IsSupportRotation && SelectRotation != SelectRotationBack) n++;
            if (IsSupportPresetPicture && LogoPresetImageName != PresetImageLogoBack?.ImageName) n++;
            else if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram && !string.IsNullOrEmpty(LogoPresetImagePath)) n++;

            if (IsSupportBootAnimation && LogoImageName != StartingUpLogoBack?.ImageName && LogoImageName != DefaultlogoImageName)
                n++;

            return n;
        }

        /// <summary>
        /// Arms the batch counter. It has to run before the apply requests go out, because replies
        /// that arrive while the counter is zero are dropped by NotifyPlaySettingsApplyCompleted.
        /// </summary>
        private void BeginPlaySettingsApplyBatch()
        {
            _playSettingsApplyRemaining = CountBasePendingOperations();
        }

        /// <summary>
        /// Records one success for the whole batch or one failure. Example with a counter of 3: two
        /// successes leave 1, and the third success records the success event. If the second reply
        /// fails instead, the failure is recorded with its reason and the counter drops to 0, so
        /// the third reply is ignored and no success is recorded.
        /// </summary>
        private void NotifyPlaySettingsApplyCompleted(bool success, string reason = "")
        {
            if (_playSettingsApplyRemaining <= 0)
            {
                return;
            }

            if (!success)
            {
                TrackPc(TerminalControlOperationType.PlaySettings, false, "", reason);
                _playSettingsApplyRemaining = 0;
                return;
            }

            _playSettingsApplyRemaining--;
            if (_playSettingsApplyRemaining == 0)
            {
                TrackPc(TerminalControlOperationType.PlaySettings, true);
            }
        }

        #region PassiveItems
        /// <summary>
        /// Set by LoadData to true only when the device offers none of the sections and the
        /// render-mode picker is hidden.
        /// </summary>
        private bool _isNoItem;
        public bool IsNoItem
        {
            get => _isNoItem;
            set => SetProperty(ref _isNoItem, value);
        }

        /// <summary>
        /// Filled from the device's DisplayWidth when it is positive, otherwise from Width, and 0
        /// when no device is selected. The tracking payload divides by it.
        /// </summary>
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


        /// <summary>
        /// Shown only when the device supports render-mode switching and the login is high-level.
        /// OnIsHighLevelLoginMessage recomputes it when the login level changes.
        /// </summary>
        private bool _isShowRenderMode;
        public bool IsShowRenderMode
        {
            get => _isShowRenderMode;
            set
            {
                SetProperty(ref _isShowRenderMode, value);
            }
        }

        /// <summary>
        /// Taken from the IsSupportAFBC flag in a successful SetRenderMode reply.
        /// </summary>
        private bool _isAFBC;
        public bool IsAFBC
        {
            get => _isAFBC;
            set
            {
                SetProperty(ref _isAFBC, value);
            }
        }

        /// <summary>
        /// Every real change made through this setter sends SetAfbc to the device. Values read back
        /// from the device are written to _isOpenAfbc directly, with a manual change notification,
        /// so that a read never triggers a send.
        /// </summary>
        private bool _isOpenAfbc;
        public bool IsOpenAfbc
        {
            get => _isOpenAfbc;
            set
            {
                if (SetProperty(ref _isOpenAfbc, value))
                {
                    SetAfbc(_isOpenAfbc);
                }
            }
        }

        /// <summary>
        /// A new selection sends SetRenderMode right away, and a null selection sends nothing. The
        /// reply handler writes _selectedRenderMode directly, so showing the device's answer does
        /// not send the mode again.
        /// </summary>
        private MemberValue _selectedRenderMode;
        public MemberValue SelectedRenderMode
        {
            get => _selectedRenderMode;
            set
            {
                if (SetProperty(ref _selectedRenderMode, value))
                {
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

        /// <summary>
        /// Returns a new list holding both OpenGL and SurfaceView. JudgmentRenderMode uses it for
        /// devices that report only EnableRenderModeSwitch and no per-mode support flags. Mvalue
        /// stores the RenderType as an int, and SelectedRenderMode casts it back.
        /// </summary>
        public static ObservableCollection<MemberValue> GetRenderModeList()
        {
            return new() {
                new MemberValue() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_OpenGL"), Mvalue = (int)RenderType.OpenGL},
                new MemberValue() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_SurfaceView"), Mvalue = (int)RenderType.SurfaceView},
            };
        }



        public System.Windows.Input.ICommand LoadDataCommand { get; set; }
        public System.Windows.Input.ICommand SetDataCommand { get; set; }
        /// <summary>
        /// Only a boxed true counts as a manual refresh, which also records a ReadPlayConfig
        /// tracking event. Null or any other value does not.
        /// </summary>
        public void LoadData(object parameter)
        {
            bool isManualRefresh = parameter is bool b && b;
        
            #region 设备刷新界面需要清空界面资源缓存，避免显示废弃数据
            // Clearing the path also stops HasBasePendingChanges from treating a path left over
            // from the previous device as a pending change.
            LogoPresetImage = null;
            LogoPresetImageName = "";
            LogoPresetImagePath = "";
            #endregion

            var currentDevice = PlayControlService.Instance.DeviceModel;
            ScreenHeight = currentDevice?.Height ?? 0;
            // Same width rule as in SetData: DisplayWidth wins when it is positive.
            ScreenWidth = currentDevice is not null ? currentDevice.DisplayWidth > 0 ? currentDevice.DisplayWidth : currentDevice.Width : 0;
            // Without a PlayManager config, none of the support flags below are touched and they
            // keep their previous values; only a log line is written.
            if (currentDevice is not null && currentDevice.SFConfig is not null && currentDevice.SFConfig.ConfigInfo.PlayManager is not null)
            {
                // Runs before the IsNoItem check below, because that check depends on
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
                    // Text settings and virtual connection both depend on the single
                    // Monitoring_Control flag.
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
                // The support flags must be set before LoadBaseInfo, because it reads them to
                // decide which values to request.
                IsSupportVolume = configInfo.Voice;
                IsSupportSyncPlay = configInfo.SyncPlay;
                IsSupportRotation = configInfo.Rotation?.IsSupport == true;
                IsSupportPresetPicture = playManage.PresetPicture;
                IsSupportBackupsAndPresetProgram = playManage.BackupsAndPresetProgram;
                IsSupportCustomizeImage = playManage.CustomizeImage;
                IsSuportBase = IsSupportVolume || IsSupportSyncPlay || IsSupportRotation || IsSupportPicture || IsSupportBootAnimation;
                LoadBaseInfo();

                // The panel shows its empty state only when no section is supported and the
                // render-mode picker is hidden.
                if (IsSuportSingle || IsSuportMutiScreen || IsSuportTextBox || IsSuportTextBox || IsSuportBase || IsShowRenderMode)
                {
                    IsNoItem = false;
                }
                else
                {
                    IsNoItem = true;
                }

                // Clears the refresh spinners of the base, splice and standalone sections.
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
                // Uses the same availability condition as the main branch, so a manual refresh is
                // tracked as failed exactly when no setup was done.
                var ok = currentDevice is not null && currentDevice.SFConfig?.ConfigInfo.PlayManager is not null;
                TrackPc(
                    TerminalControlOperationType.ReadPlayConfig,
                    ok,
                    reason: ok ? string.Empty : "未找到设备播放功能列表");
            }
        }

        /// <summary>
        /// Sends each supported section whose edited values differ from its last read-back. The
        /// base settings are handled last and outside the config check, based only on IsSuportBase
        /// and the pending state. The screen size is refreshed at the end from the current device.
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
                        // Any one of enable, duration, file mode or entry animation differing is
                        // enough to send the section. When all four match, the apply button is
                        // just disabled and nothing is sent.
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
                        // With no read-back yet there is nothing to compare against, so the
                        // section is sent as it is.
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
                        // Even with dirty values, the splice settings are sent only in legacy
                        // splice mode or when this device is not a splice slave.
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
                    // Compares the three virtual-connection values against their read-back copies.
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

            // Sent only when at least one base item is pending, so unchanged base settings are not
            // sent again.
            if (IsSuportBase && HasBasePendingChanges())
                OnApplyBase(null);

            ScreenHeight = currentDevice?.Height ?? 0;
            ScreenWidth = currentDevice is not null ? currentDevice.DisplayWidth > 0 ? currentDevice.DisplayWidth : currentDevice.Width : 0;
        }

        /// <summary>
        /// Picks one of three cases. Newer devices report RenderMode.IsSupport, and the list is
        /// rebuilt from their per-mode flags, so it can end up with one mode or none. Older devices
        /// report only EnableRenderModeSwitch and get both modes. Other devices hide the picker. In
        /// both supported cases the picker is shown only for a high-level login, and LoadRenderMode
        /// then reads the current mode.
        /// </summary>
        private void JudgmentRenderMode(DeviceModel currentDevice)
        {
            if (currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode.IsSupport)
            {
                if (Config.CommonAppConfig.IsHighLevelLogin)
                {
                    IsShowRenderMode = true;
                }
                RenderModeInfo renderModeInfo = currentDevice.SFConfig.ConfigInfo.PlayManager.RenderMode;
                // The list is rebuilt from scratch so that modes from a previously selected device
                // do not remain.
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
        /// The condition reduces to RenderMode.IsSupport or EnableRenderModeSwitch, the same two
        /// cases in which JudgmentRenderMode can show the picker. Devices without render-mode
        /// support keep their current visibility.
        /// </summary>
        private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
        {
            var currentDevice = PlayControlService.Instance.DeviceModel;
            if (currentDevice?.SFConfig?.ConfigInfo.PlayManager is not null)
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

        /// <summary>
        /// On success, the selection follows the RenderType the device reports, not the one
        /// requested. If that type is not in RenderModeList, FirstOrDefault leaves the selection
        /// null. The AFBC state is then read again. On failure, the selection is left as the user
        /// chose it.
        /// </summary>
        private void SetRenderMode(RenderType renderType)
        {
            PlayControlService.Instance.SetRenderMode((result) =>
            {
                if (result is not null && result.IsSuccess && result.Data is not null)
                {
                    IsAFBC = result.Data.IsSupportAFBC;
                    _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == (int)result.Data.RenderType);
                    // The change notification is raised by hand because the backing field was set
                    // directly, which avoids the setter's send.
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("SelectedRenderMode"));
                    NLogHelper.LogDebug("设置渲染模式成功");
                    ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), ResourceDictionaryManager.GetResource("ScreenCtl_RenderingMode")), Common.Enum.ResultType.Success);
                    PlayControlService.Instance.GetAfbc((a) =>
                    {
                        if (a is not null && a.IsSuccess && a.Data is not null)
                        {
                            // Written to the backing field so that showing the device's AFBC state
                            // does not send SetAfbc back.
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
        /// <summary>
        /// The last volume the device confirmed. A difference from _audioValue marks the volume as
        /// pending.
        /// </summary>
        private double _audioValueBack;

        // 同步播放

        private bool _syncPlay;
        private bool _syncPlayBack;


        // 旋转

        private ObservableCollection<string> _rotationList;

        /// <summary>
        /// Index into RotationList, 0..3, standing for 0°, 90°, 180° and 270°.
        /// </summary>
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

        /// <summary>
        /// A boot logo with this name is never treated as a pending change.
        /// </summary>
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

        /// <summary>
        /// Duration in milliseconds, as the tracking payload converts it with
        /// TimeSpan.FromMilliseconds.
        /// </summary>
        private long _duration;

        /// <summary>
        /// Last standalone-play settings read from the device. SetData compares the edited values
        /// against it.
        /// </summary>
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

        /// <summary>
        /// Last splice settings read from the device. SetData passes it to IsAutoSpliceDirty.
        /// </summary>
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

        /// <summary>
        /// Read-back copy of the virtual-connection switch, compared in SetData.
        /// </summary>
        private bool _isVirtualConnectionBack;

        #endregion VirtualConnection
        #region Customize_Image
        private bool _customizeImage;

        private bool _hasCustomizeImage;

        private BitmapImage _customizeImageBitMap;
       
        private bool _isOffLineButtonVisible;
        

        #endregion Customize_Image

        /// <summary>
        /// 开机LOGO开关（编辑中的 StartingUpLogo.Enable）
        /// </summary>
        public bool StartLOGOOpen
        {
            get => StartingUpLogo?.Enable ?? false;
            // Does nothing when no StartingUpLogo is loaded or the value is unchanged, and raises
            // a notification only on a real change. The getter reports false while StartingUpLogo
            // is null.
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

        /// <summary>
        /// 读取基础设置中设备支持的项：音量、同步播放、预置画面。先写回读副本再写当前值，
        /// 这样读回本身不会点亮应用按钮。
        /// </summary>
        private void LoadBaseInfo()
        {
            if (IsSupportVolume)
            {
                // Each read is independent and asynchronous. A failed read leaves the previous
                // values in place.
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
                        // The current value is copied from the read-back, so the two match and
                        // rotation is not pending. For example, 270 gives 270 / 90 = 3, 360 wraps
                        // to 0 through the modulo, and 100 truncates to 1.
                        SelectRotation = SelectRotationBack;
                    }
                });
            }
            // Preset pictures are read through GetPresetLOGO. The boot-animation logo is not read
            // here.
            if (IsSupportPresetPicture)
            {
                GetPresetLOGO();
            }
        }

        /// <summary>
        /// 基础应用中的音量：成功后该值成为新的回读值
        /// </summary>
        private void SetAudioValue(double audioValue)
        {
            // The requested value is captured, and on success it becomes the read-back. This path
            // counts toward an apply batch, unlike SetAudio.
            PlayControlService.Instance.SetVolume((int)audioValue, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                // The tracked value is the volume truncated to an int, matching what was sent.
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
            // Updates the read-back on success, so a later base apply does not send the same
            // volume again. It does not report to the apply batch.
            PlayControlService.Instance.SetVolume(audioValue, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                TrackPc(TerminalControlOperationType.Volume, isSuccess, audioValue.ToString(), result?.OriginalMessage ?? string.Empty);
                ApplyBaseResult(isSuccess, result?.Code, () => AudioValueBack = audioValue);
            });
        }

        private void SetSyncPlay()
        {
            // Captured before the request so the read-back records what was actually sent, even if
            // SyncPlay changes while the request is in flight.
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
            // The index is sent as degrees. For example, index 2 is sent as 180.
            PlayControlService.Instance.SetRotation(rotation * 90, result =>
            {
                var isSuccess = result is { IsSuccess: true };
                // The tracked value is the rotation label. An index outside RotationList, or a
                // null list, gives an empty string.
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
            // Runs the success action, which updates the read-back. On failure, code -1004 shows
            // the timeout message and any other code or a null code shows the generic error.
            if (isSuccess)
            {
                onSuccess();
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(code == -1004 ? "ScreenCtl_SetErrorTimeout" : "ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
        }

    }
}
