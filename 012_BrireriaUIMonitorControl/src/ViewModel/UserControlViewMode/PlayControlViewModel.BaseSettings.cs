/*
 * Holds the base-settings part of the play-control view model: device capability flags, volume,
 * sync play, rotation, boot logo and preset picture, plus the constructor, load and unload hooks,
 * and a change tracker. Render mode and AFBC are read and written through PlayControlService
 * callbacks, and each callback writes a backing field and raises the change itself. Each editable
 * group keeps a "Back" copy or a last-read object holding the device values. The OnPropertyChanged
 * override compares live values with these copies to turn each group's apply button on or off. The
 * comparison for a group is skipped while its loading flag is set.
 */
using Config;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control;
using Brireria.Core.Device.Model;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Control.PlayControl.Model;
using System.Windows.Media.Imaging;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// Sends the requested AFBC state to the device and reports the outcome through ResultBox;
        /// isOpen is passed to the service as the last argument, after the callback.
        /// </summary>
        private void SetAfbc(bool isOpen)
        {
            PlayControlService.Instance.SetAfbc(new Action<ResultData<OperateAfbcResult>>(result =>
            {
                // A null result, a failed call or missing data are handled the same way as a
                // device that answers with Value false.
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // Value == true is written out because Value is compared as a bool here; only
                    // an explicit true counts as success.
                    if (result.Data.Value == true)
                    {
                        NLogHelper.LogDebug("设置AFBC成功");
                        ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Common_ApplySuccess"), "AFBC"), ResultType.Successful);
                    }
                    else
                    {
                        // On rejection the backing field is inverted rather than set from isOpen,
                        // so the outcome depends on the field's current value (true becomes
                        // false). PropertyChanged is raised by hand because the public setter is
                        // bypassed, and this moves bound toggles back.
                        _isOpenAfbc = !_isOpenAfbc;
                        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOpenAfbc)));
                        NLogHelper.LogDebug("设置AFBC失败");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Warning);
                    }
                }
                else
                {
                    // Same rollback as the rejected case above, used when the call itself failed
                    // or returned no data.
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
        /// Starts two separate reads, render mode and then AFBC state. Each has its own callback,
        /// and neither waits for the other in this code.
        /// </summary>
        private void LoadRenderMode()
        {
            PlayControlService.Instance.GetRenderMode(new Action<ResultData<RenderMode>>(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // The device's IsSupportAFBC flag is stored in IsAFBC, which is separate from
                    // the IsOpenAfbc on/off state read further down.
                    this.IsAFBC = result.Data.IsSupportAFBC;
                    // Matches the list entry whose Mvalue equals the numeric RenderType. If no
                    // entry matches, FirstOrDefault leaves the selection null. The field is
                    // written directly and the notification is raised by hand, so
                    // SelectedRenderMode's setter logic does not run for a device read.
                    _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == (int)result.Data.RenderType);
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedRenderMode)));
                    NLogHelper.LogDebug("获取渲染模式成功");
                }
                else
                {
                    // On a failed read the public setter is used, clearing the selection through
                    // the normal setter path.
                    SelectedRenderMode = null;
                    NLogHelper.LogDebug("获取渲染模式失败");
                }
            }));
            PlayControlService.Instance.GetAfbc(new Action<ResultData<OperateAfbcResult>>(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // The AFBC state from the device replaces the local field without going
                    // through IsOpenAfbc's setter. If the read fails, the previous value is kept
                    // and only a log line is written.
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
            // Every assignment is logged, including one that leaves the value unchanged. The
            // preset-picture setters below call this setter each time they change.
            set
            {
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
                // IsSupportPicture is kept equal to IsSupportPresetPicture OR
                // IsSupportBackupsAndPresetProgram. For example, preset true and backups false
                // gives true; both false gives false.
                SetProperty(ref _isSupportPresetPicture, value);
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
                // Repeats the same OR rule as IsSupportPresetPicture, so changing either flag
                // alone recomputes IsSupportPicture.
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
            // Volume is kept as a whole number. The setter truncates toward zero (for example 42.9
            // becomes 42) and the getter casts again. Comparisons with AudioValueBack in
            // OnPropertyChanged therefore work on integers.
            get { return (int)_audioValue; }
            set { SetProperty(ref _audioValue, (int)value); }
        }

        /// <summary>
        /// Last volume read from the device. OnPropertyChanged compares it with AudioValue to
        /// decide whether the base apply button is enabled, and it is truncated the same way.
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
        /// Device copy of SyncPlay, used only for the change comparison in OnPropertyChanged.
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

        public int SelectRotation
        {
            get => _selectRotation;
            set { SetProperty(ref _selectRotation, value); }
        }

        /// <summary>
        /// Device copy of SelectRotation, compared with the live value in OnPropertyChanged.
        /// </summary>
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
        /// Set once in the constructor as "width*height" from the device model, for example
        /// "1920*1080".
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
        /// Device copy of the boot-logo settings. Its Enable and ImageName are the baseline that
        /// StartingUpLogo and LogoImageName are compared against.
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

        /// <summary>
        /// Resolves Image\Logo.png under the application's startup folder.
        /// </summary>
        private string DefaultLogoImagePath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Image\\Logo.png");
        /// <summary>
        /// Starts at DefaultlogoImageName. OnPropertyChanged treats this default name as unchanged
        /// even when it differs from the device copy's ImageName.
        /// </summary>
        private string _logoImageName = DefaultlogoImageName;
        public string LogoImageName
        {
            get { return _logoImageName; }
            set { SetProperty(ref _logoImageName, value); }
        }

        /// <summary>
        /// Device copy of the preset picture. Its ImageName is compared with LogoPresetImageName to
        /// detect edits.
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

        /// <summary>
        /// Default name for the preset picture. If PresetImageLogoBack is null, this non-null name
        /// never equals the null copy, so the base apply button is enabled.
        /// </summary>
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
                // The button text and icon are swapped only when SetProperty reports that the
                // value changed.
                if (SetProperty(ref _isTesting, value))
                {
                    if (_isTesting)
                    {
                        // The resource key is stored as well as the text it resolves to, so
                        // LanguageChanged can look up ButtonContent again in the new language.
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

        /// <summary>
        /// Starts with the same key that _ButtonContent is resolved from, so the stored key and the
        /// displayed text agree before IsTesting is first set.
        /// </summary>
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
        /// A debouncer over int values, built with a 400 ms span and 0 as its second argument. The
        /// int type matches the whole-number volume kept by AudioValue.
        /// </summary>
        private ActionDebouncer<int> _setVolumnValueDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400), 0);

        /// <summary>
        /// 单屏操作失败提示
        /// </summary>
        private string _singleErrorMsg = "";

        /// <summary>
        /// Starts as true to match _fileMode's initial "FULL"; the constructor sets IsChecked_FULL
        /// to true again through the property.
        /// </summary>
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

        /// <summary>
        /// Legacy splicing is the starting mode. IsLegacySplice is one of the properties whose
        /// change refreshes the multi-screen display properties in OnPropertyChanged.
        /// </summary>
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
        /// Sets up the localized lists, the default selections, the screen size text, the rotation
        /// choices, a busy-reset timer and the two commands. It then registers for language changes
        /// so localized text can be rebuilt later.
        /// </summary>
        public PlayControlViewModel()
        {
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            // Indexing [0] requires GetAnimationTypeList to return at least one entry; an empty
            // list throws ArgumentOutOfRangeException here.
            SelectedAnimationType = AnimationTypeList[0];
            IsChecked_FULL = true;
            IsChecked_LeftToRight = true;
            IsChecked_Amount = true;
            WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);
            SpliceModeList = BuildSpliceModeList();

            ScreenString = (PlayControlService.Instance.DeviceModel.Width).ToString() +
                "*" + (PlayControlService.Instance.DeviceModel.Height).ToString();

            //初始化旋转方向的下拉选项
            RotationList = new ObservableCollection<string>() { "0°", "90°", "180°", "270°" };
            // Works as a one-shot timer: the first Tick stops it and clears IsBusy. IsBusy is
            // therefore reset 3 seconds after the timer is started.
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
            // Unsubscribing first means a second OnLoaded after an earlier load does not add a
            // second subscription for the same handler. Messages are delivered with DataBind
            // dispatcher priority.
            global::Base.MessageCenter.MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            global::Base.MessageCenter.MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage, false, DispatcherPriority.DataBind);
        }

        public override void OnUnLoad()
        {
            // 取消订阅消息
            global::Base.MessageCenter.MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            // Stopping the timer on unload keeps a pending Tick from clearing IsBusy after the
            // view is gone. The base unload runs last.
            _timer.Stop();
            base.OnUnLoad();
        }

        /// <summary>
        /// Rebuilds everything whose text comes from resource lookups. The animation list is
        /// recreated and the previous choice is found again by _selectedMvalue, falling back to the
        /// first entry.
        /// </summary>
        private void LanguageChanged(object sender, LanguageType e)
        {
            AnimationTypeList = new ObservableCollection<MemberValue>(new MemberValue().GetAnimationTypeList());
            SelectedAnimationType = AnimationTypeList.FirstOrDefault(x => x.Mvalue == _selectedMvalue) ?? AnimationTypeList[0];
            WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);
            ButtonContent = ResourceDictionaryManager.GetResource(_buttonContentRecordKey);
            SetRenderModeDisplayMultiLanguage();
            SpliceModeList = BuildSpliceModeList();
            // SpliceModeList was just replaced, so SelectedSpliceModeItem is raised again to make
            // the binding resolve the selection against the new list.
            RaisePropertyChanged(nameof(SelectedSpliceModeItem));
        }

        #region 屏幕设置

        /// <summary>
        /// The base notification runs first. Each section below then reacts to specific property
        /// names, and most sections are skipped while their own loading flag is set. This keeps
        /// values written during a device read from enabling the apply buttons.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (!IsSingleLoading)
            {
                switch (e.PropertyName)
                {
                    // The comparison dereferences SelectedAnimationType.Mvalue, so
                    // SelectedAnimationType must be non-null whenever LastStandAlonePlayManageInfo
                    // is set and one of these properties changes.
                    case nameof(IsSingleOpen):
                    case nameof(SelectedAnimationType):
                    case nameof(FileMode):
                    case nameof(Duration):
                        // 检查用户修改后的值与基础值是否相同
                        if (LastStandAlonePlayManageInfo != null)
                        {
                            // The single-screen button is enabled only if some edited value
                            // differs from the last values read from the device. When nothing has
                            // been read yet, the else branch below enables the button.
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
                // This section runs even during loading, so the editable and combo-enabled states
                // follow the loading and rotating flags at all times.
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
                    // Whenever one of these inputs changes outside loading, the dependent
                    // multi-screen display properties are refreshed. IsMutiScreenBtnRotating
                    // therefore triggers both this refresh and the one above.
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
                    // StartLOGOOpen is one of the triggers, but the comparison itself checks
                    // StartingUpLogo?.Enable against the device copy.
                    case nameof(AudioValue):
                    case nameof(SyncPlay):
                    case nameof(SelectRotation):
                    case nameof(StartLOGOOpen):
                    case nameof(LogoImageName):
                    case nameof(LogoPresetImageName):

                        // The button is disabled only when all six checks match. Example: volume
                        // 50 versus 50, same sync and rotation, logo name equal to the default,
                        // and preset name equal to the copy gives disabled. If both logo objects
                        // are null, their Enable values compare equal as null.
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
    }
}
