/*
 * Drives the play-control panel's base settings (volume, sync play, rotation, preset logo, boot
 * animation), USB stand-alone play, and multi-screen splice against a connected device. Each
 * ICommand wraps a handler that calls the PlayControlService.Instance singleton with a callback.
 * The stand-alone callbacks move onto a background Task and marshal UI updates through
 * Application.Current.Dispatcher.Invoke. Values last read from the device (the …Back fields,
 * LastStandAlonePlayManageInfo, LastAutoSpliceManageInfo) act as baselines. Apply steps compare
 * the current UI against them, so only changed settings are sent and apply buttons stay disabled
 * until something differs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.PlayControl.Model;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.View.UserControlView;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using brireria.Core.Device.Control.PlayControl.Model;
using Brireria.Bll.Model;
using Brireria.Bll.Program;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// Re-entry guard for OnTestPreset. That handler sets it to true before sending anything
        /// and returns at once while it is already true.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        #region base

        /// <summary>
        /// Pushes a pending preset logo to the device, then toggles the preset-picture test. Logo
        /// upload comes first so the test shows the newly chosen image rather than the one last
        /// read from the device.
        /// </summary>
        public void OnTestPreset(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The two logo branches are exclusive on IsSupportPresetPicture. Devices with
                // native preset-picture support get SetPresetLOGO, but only when the chosen name
                // differs from the last-read PresetImageLogoBack. Devices without it but with
                // backup/preset programs get ConfigurationPresetScreen from a non-empty path.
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
                // A failed logo upload is only logged, so the test toggle below still runs.
                NLogHelper.LogError($"测试前下发预置图片失败:{e.Message}");
            }
            
            // The same command both starts and stops the test: the flipped value is what
            // TestPresetImage receives. A failed callback only logs and does not flip IsTesting
            // back.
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
            // The timer is started after every toggle, whether the test was switched on or off.
            _timer.Start();
        }
        /// <summary>
        /// 加载基础信息
        /// </summary>
        public ICommand LoadBase
        {
            get
            {
                // A new DelegateCommand is built on every read of the property. Its can-execute
                // always returns true, so the command is never disabled; the other command
                // properties here follow the same pattern.
                return new DelegateCommand<object>(OnLoadBase, arg =>
                {
                    return true;
                });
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
        /// Sends every supported base setting whose UI value differs from its last-read …Back
        /// value. For example, with volume supported, AudioValue 50 and AudioValueBack 40, it calls
        /// SetAudioValue(50), while an unchanged SyncPlay is skipped.
        /// </summary>
        public void OnApplyBase(object obj)
        {
            // The batch call sets _playSettingsApplyRemaining. A count of zero means there is
            // nothing to send, so the method returns before any device call.
            BeginPlaySettingsApplyBatch();
            if (_playSettingsApplyRemaining == 0)
            {
                return;
            }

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

            // Same exclusive preset-logo rule as in OnTestPreset.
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
            // The boot animation is sent only when the chosen logo differs both from the last-read
            // StartingUpLogoBack and from DefaultlogoImageName.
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
        /// SelectRotationImage records whether the selection differs from the last-read rotation.
        /// Only a differing selection is sent immediately through SetRotation.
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

        /// <summary>
        /// Unlike OnApplyBase, this sends sync play without comparing it to SyncPlayBack.
        /// </summary>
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

        /// <summary>
        /// Truncates AudioValue to int and sends it through SetAudio, not the SetAudioValue path
        /// used by OnApplyBase.
        /// </summary>
        public void OnValueChangeCommand(object obj)
        {
            SetAudio((int)AudioValue);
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
        /// A non-null selection also caches its Mvalue in _selectedMvalue. A null selection is
        /// still stored but leaves _selectedMvalue at its previous value.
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
        /// Non-positive durations are coerced to 1, so 0 or -5 both become 1.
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

        /// <summary>
        /// Refreshes the stand-alone play panel from the device. It marks loading and clears any
        /// old error, and the callback continues on a background Task. Passing true also records a
        /// ReadPlayConfig tracking event; within this code only OnLoadSingle does that.
        /// </summary>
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
                    // Success needs a non-null response whose IsSuccess is true; a null response
                    // counts as failure.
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
                                // The read result becomes the baseline that OnApplySingle later
                                // replaces on a successful write.
                                LastStandAlonePlayManageInfo = SPManageInfo;
                                IsSingleOpen = SPManageInfo.Enable;
                                Duration = SPManageInfo.Duration;
                                FileMode = SPManageInfo.FileMode;
                                // Any FileMode other than exactly "FULL", including null, checks
                                // the ORIGINAL_RATIO option.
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

                                // If no entry in AnimationTypeList matches the device's InAnimation
                                // value, the current selection is kept.
                                SelectedAnimationType =
                                    AnimationTypeList.FirstOrDefault(p => p.Mvalue == SPManageInfo?.InAnimation)
                                    ?? SelectedAnimationType;
                            }

                            // When the device returns no data, the panel shows disabled with a
                            // duration of 10 * 1000.
                            if (null == SPManageInfo)
                            {
                                IsSingleOpen = false;
                                Duration = 10 *
                                           1000;
                            }

                            // The Duration setter alone would turn a non-positive device value
                            // into 1. This overrides it: a device value of 0 becomes 1 in the
                            // setter above, then 10000 here.
                            if (null != SPManageInfo && SPManageInfo.Duration <= 0)
                            {
                                Duration = 10 * 1000;
                            }
                        });
                    }
                    else
                    {
                        NLogHelper.LogDebug("获取单机播放失败");
                        IsSingleError = true;
                        // Code -1004 picks the no-response text. Any other failure, including a
                        // null response, picks the response-error text. These failure fields are
                        // set on the background thread, not through the dispatcher.
                        if (info?.Code == -1004)
                        {
                            SingleErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                        }
                        else
                        {
                            SingleErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                        }
                    }

                    // Dispatcher.Invoke is synchronous, so on success these run only after the UI
                    // fields are filled. The apply button starts disabled because the freshly read
                    // state matches the UI.
                    IsSingleLoading = false;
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
        /// FileMode follows IsChecked_FULL alone; any unchecked state maps to "ORIGINAL_RATIO".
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

        /// <summary>
        /// Builds the config from the current UI and sends it. SelectedAnimationType must be
        /// non-null here because its Mvalue is read directly. The button is disabled and the
        /// spinner shown before the send, so a second click cannot start another write.
        /// </summary>
        public void OnApplySingle(object obj)
        {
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
                        // The spinner is cleared whatever the outcome.
                        IsSingleBtnRotating = false;
                        
                        // 埋点
                        TerminalControlOperationType target = IsSingleOpen ? TerminalControlOperationType.EnableUsbSimpleProgram : TerminalControlOperationType.DisableUsbSimpleProgram;
                        // Two tracking events are recorded per write. One is enable or disable,
                        // chosen from IsSingleOpen as it stands when the callback runs. The other
                        // is InputPlaySettings, carrying the edited values; both share the success
                        // flag and the raw device message.
                        bool isSuccess = info is { IsSuccess: true };
                        TrackPc(target, isSuccess, "", info?.OriginalMessage ?? string.Empty);
                        // 编辑
                        TrackPc(TerminalControlOperationType.InputPlaySettings, isSuccess,
                            BuildInputPlaySettingsTrackingValue(), info?.OriginalMessage ?? string.Empty);

                        // On success the sent config becomes the new baseline and the button stays
                        // disabled. On failure the button is re-enabled so the user can retry, and
                        // -1004 again selects the timeout text.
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

        public int Amount
        {
            get => _amount;
            set
            {
                // Amounts of 1 or less are stored as 1, so 0 becomes 1.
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

        public int SelectedSpliceMode
        {
            get => _selectedSpliceMode;
            set
            {
                // SetProperty returns true only on an actual change, so SelectedSpliceModeItem is
                // re-notified only then.
                if (SetProperty(ref _selectedSpliceMode, value))
                {
                    RaisePropertyChanged(nameof(SelectedSpliceModeItem));
                }
            }
        }

        public MemberValue SelectedSpliceModeItem
        {
            // Maps the numeric mode back to its list entry. It yields null when the list is null
            // or no entry has that Mvalue.
            get => SpliceModeList?.FirstOrDefault(x => x.Mvalue == SelectedSpliceMode);
            set
            {
                // A null selection from the combo box is ignored, so clearing the box does not
                // reset the mode.
                if (value == null)
                {
                    return;
                }

                SelectedSpliceMode = value.Mvalue;
            }
        }

        /// <summary>
        /// These computed flags raise no change events of their own.
        /// NotifyMutiScreenDisplayProperties must run after any input they read changes. The
        /// new-protocol panel shows only for mode 1, the entry whose text comes from the "Auto"
        /// resource.
        /// </summary>
        public bool IsNewSpliceConfigPanelVisible => !IsLegacySplice && SelectedSpliceMode == 1;

        public bool IsLegacySpliceConfigPanelVisible => IsLegacySplice && IsMutiScreenOpen;

        public bool IsMutiScreenConfigEditable => !IsSpliceSlaveDevice && !IsMutiScreenLoading && !IsMutiScreenBtnRotating;

        public bool IsSpliceModeComboEnabled => !IsLegacySplice && !IsSpliceSlaveDevice && !IsMutiScreenLoading && !IsMutiScreenBtnRotating;

        /// <summary>
        /// Builds the splice-mode entries with Mvalue 1, 2 and 0, listed in that order so the close
        /// option comes last. Display text comes from resources, so it follows the current language
        /// at build time.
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
        /// Snapshot of the splice UI passed to IsAutoSpliceDirty for comparison with the last-read
        /// device info. Direction is 0 when left-to-right is checked and 1 otherwise. Mode is 0
        /// when the by-amount option is checked and 1 otherwise.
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
            // Width limits come from the service's reading of the device info;
            // ClampMutiScreenWidth and CalculateMutiScreenMaxAmount depend on them.
            var (minWidth, maxWidth) = PlayControlService.Instance.ResolveAutoSpliceWidthLimits(manageInfo);
            MutiScreenMinWidth = minWidth;
            MutiScreenMaxWidth = maxWidth;
        }

        /// <summary>
        /// Forces a width into the device limits. With min 100 and max 500: 50 gives 100, 700 gives
        /// 500 and 300 stays 300. The lower bound is tested first, so it wins if min exceeds max.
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
        /// Raises change events for the four computed splice flags, then recomputes the apply
        /// button.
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
            // While a read is in progress the button state is left untouched; the load path sets
            // it when done.
            if (IsMutiScreenLoading)
            {
                return;
            }

            // On the new protocol a slave device cannot change its configuration, so applying is
            // blocked whatever the UI shows.
            if (!IsLegacySplice && IsSpliceSlaveDevice)
            {
                IsMutiScreenBtnEnabled = false;

                return;
            }

            // With no baseline read yet there is nothing to compare against, so applying is
            // allowed.
            if (LastAutoSpliceManageInfo == null)
            {
                IsMutiScreenBtnEnabled = true;

                return;
            }

            // Otherwise the button is enabled only when the service reports the UI differs from
            // the last-read info.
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
        /// Largest splice count allowed: the smaller of how many screens fit in the maximum width
        /// and the interface limit, never below 1. Example: ScreenWidth 1920 and MutiScreenMaxWidth
        /// 7680 give 4; an interface limit of 8 leaves 4.
        /// </summary>
        private int CalculateMutiScreenMaxAmount(int? interfaceMaxAmount)
        {
            // A non-positive screen width is treated as 1 so the division below cannot divide by
            // zero.
            int screenW = ScreenWidth <= 0 ? 1 : ScreenWidth;
            int fromWidth = MutiScreenMaxWidth / screenW;
            fromWidth = fromWidth < 1 ? 1 : fromWidth;
            // A null or non-positive interface limit falls back to DefaultAutoSpliceMaxAmount.
            int interfaceV = interfaceMaxAmount is > 0 ? interfaceMaxAmount.Value : DefaultAutoSpliceMaxAmount;
            int n = fromWidth < interfaceV ? fromWidth : interfaceV;
            return n < 1 ? 1 : n;
        }

        #endregion
    }
}
