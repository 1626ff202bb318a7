/*
 * Backs several device settings panels with bound state and commands: subtitle text-box options,
 * virtual connection, deletion of the custom offline picture, and standalone multi-screen
 * splicing. Each load method sets a loading flag and clears the error state. It then asks a
 * service singleton for the device's values and copies them into bindable properties inside the
 * callback. Each apply method builds a request from the current bound values, sends it, and
 * reports the outcome through ResultBox. Virtual connection keeps a second "Back" copy of its
 * values. Multi-screen splicing reuses the last loaded device info as the base of its set request.
 */
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brireria.UI.MonitorControl.View.UserControlView;
using System.Windows.Input;
using Brireria.UI.MonitorControl.View;
using Brireria.UI.Common.View;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.Core.Device.Control.PlayControl.Model;
using Brireria.Bll.Device.Control;
using Brireria.Bll.JTTraffic;
using Brireria.Bll.Device;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using System.Windows.Media.Imaging;
namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : LifecycleViewModelBase
    {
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
        /// <summary>
        /// OnLoadTextBox only ever clears this message; its failure paths set IsTextBoxError and
        /// leave the message empty.
        /// </summary>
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
        /// <summary>
        /// Each read of the property builds a new DelegateCommand whose can-execute predicate
        /// always returns true, so the command itself never disables.
        /// </summary>
        public ICommand LoadTextBox
        {
            get
            {
                return new DelegateCommand<object>((arg) => OnLoadTextBox(arg), (arg) => true);
            }
        }

        public void OnLoadTextBox(object obj)
        {
            // Loading and error state are reset before the request, so an earlier failure is not
            // still shown while the new load runs.
            this.IsTextBoxLoading = true;
            this.IsTextBoxError = false;
            this.TextBoxErrorMsg = "";
            PartialUpdateService.Instance.GetTextBoxInfo((result) =>
            {
                // A null result and an unsuccessful result are both treated as errors; in every
                // error case the three option flags keep whatever values they had before.
                if (result != null && result.IsSuccess)
                {
                    TextBoxInfo textbox = result.Data;
                    // A successful response with null Data is still an error.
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

                // The loading flag is cleared and the apply button is disabled on every outcome,
                // whether success or error.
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

        public void OnApplyTextBox(object obj)
        {
            // Only the three option flags go into the request; none of the text-box button state
            // is changed before or after the call.
            TextBoxInfo textbox = new TextBoxInfo();
            textbox.IsTextAntiAliasing = this.IsTextAntiAliasing;
            textbox.IsTextAdaptation = this.IsTextAdaptation;
            textbox.IsStreamingPlayback = this.IsStreamingPlayback;
            PartialUpdateService.Instance.SetTextBoxInfo(textbox, (result) =>
            {
                var success = result != null && result.IsSuccess;
                // Tracking is recorded before the outcome is shown; when the result is null, an
                // empty string is passed as the message.
                TrackPc(TerminalControlOperationType.InputPlaySettings, success, "", result?.OriginalMessage ?? string.Empty);
                // The counter is reset to 0 on success and on failure alike.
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

        /// <summary>
        /// The three Back properties hold the device values as last loaded or last successfully
        /// applied; OnLoadVirtualConnection and OnApplyVirtualConnection always write them together
        /// with the editable values.
        /// </summary>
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
            // Loading and error state are reset first, mirroring OnLoadTextBox.
            this.IsVirtualConnectionLoading = true;
            this.IsVirtualConnectionError = false;
            this.VirtualConnectionErrorMsg = "";
            PartialUpdateService.Instance.GetVirtualConnection((result) =>
            {
                // A null result, an unsuccessful result or null Data set only the error flag; the
                // editable and Back values then keep their previous contents.
                if (result != null && result.IsSuccess)
                {
                    VirtualConnection connection = result.Data;
                    if (connection != null)
                    {
                        // The chained assignment gives the editable property and its Back copy the
                        // same loaded value.
                        this.IsVirtualConnection = this.IsVirtualConnectionBack = connection.IsVirtualConnection;
                        // The threshold is raised to at least 60 on load: a device value of 30
                        // becomes 60 in both properties, while 90 stays 90.
                        this.TimeThreshold = this.TimeThresholdBack = connection.TimeThreshold < 60 ? 60 : connection.TimeThreshold;
                        // A program number of zero or below becomes 1: for example, -2 or 0 load
                        // as 1, and 3 stays 3.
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

                this.IsVirtualConnectionLoading = false;
                // The apply button is disabled after every load, even a failed one.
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
            // The values are sent exactly as bound; the 60 and 1 minimums above are only applied
            // when loading.
            VirtualConnection connection = new VirtualConnection();
            connection.IsVirtualConnection = this.IsVirtualConnection;
            connection.TimeThreshold = this.TimeThreshold;
            connection.PlayProgramNumber = this.PlayProgramNumber;
            // The button is disabled and set spinning before the call. On success it stays
            // disabled; on failure it is re-enabled so the same values can be sent again.
            this.IsVirtualConnectionBtnEnabled = false;
            this.IsVirtualConnectionBtnRotating = true;
            PartialUpdateService.Instance.SetVirtualConnection(connection, (result) =>
            {
                this.IsVirtualConnectionBtnRotating = false;
                if (result != null && result.IsSuccess)
                {
                    // The Back copies are updated only after the device accepts the values, so
                    // they keep tracking what the device holds.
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
        /// Deletion runs only when the capability flag is set; otherwise it writes a debug log and
        /// shows no message.
        /// </summary>
        public void OnOfflineDeletePictureCmd(object obj)
        {
            if (IsSupportCustomizeImage)
            {
                NLogHelper.LogDebug("断网图片删除，开始");
                // Deletion takes two steps: fetch the device's offline file list, then delete by
                // the path of its picture entry.
                PlayControlService.Instance.GetOffLineImageInfo(rst =>
                {
                    if (rst != null && rst.IsSuccess)
                    {
                        var fileList = rst.Data;
                        if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                        {
                            // Any and then First pick the first entry typed as a picture; if there
                            // are several, only that first path is deleted.
                            if (fileList.customFileList.Any(x => x.fileType == (int)OfflineFileType.Picture))
                            {
                                NLogHelper.LogDebug("断网图片删除，获取断网图片信息存在");
                                var path = fileList.customFileList.First(x => x.fileType == (int)OfflineFileType.Picture).filePath;
                                if (!string.IsNullOrEmpty(path))
                                {
                                    NLogHelper.LogDebug("断网图片删除，获取断网图片路径成功【" + path + "】");
                                    PlayControlService.Instance.DeleteOffLineImage(path, Res =>
                                    {
                                        if (Res != null && Res.IsSuccess)
                                        {
                                            NLogHelper.LogDebug("断网图片删除，【成功】" + path);
                                            // The success message is queued to the UI dispatcher,
                                            // while HasCustomizeImage and CustomizeImageBitMap are
                                            // assigned directly on whatever thread runs this
                                            // callback.
                                            Application.Current.Dispatcher.InvokeAsync(() => ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_OfflinePictureDelSucess"), ResultType.Success));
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
                                    // An empty path, a missing picture entry, an empty or null
                                    // list and a failed query all show the same delete-error
                                    // message; only the debug logs tell them apart.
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
        /// <summary>
        /// Like the delete command, this getter creates a fresh command on each read, and the
        /// command can always execute.
        /// </summary>
        public ICommand OfflinePictureCmd
        {
            get { return new DelegateCommand<object>(OnOfflinePictureCmd, arg => true); }
        }
        #endregion
        #region 单机播放-多屏拼接
        /// <summary>
        /// Nothing in this file binds a command to this method; it is called directly. The whole
        /// callback body is marshalled through UiDispatcherHelper.Invoke at Normal priority, so
        /// every property update here runs on the UI thread.
        /// </summary>
        public void LoadMutiScreenInfo()
        {
            this.IsMutiScreenLoading = true;
            this.IsMutiScreenError = false;
            this.MutiScreenErrorMsg = "";

            PlayControlService.Instance.GetAutoSpliceInfo((info) =>
            {
                UiDispatcherHelper.Invoke(() =>
                {
                    if (info != null && info.IsSuccess)
                    {
                        NLogHelper.LogDebug("获取多屏拼接成功:");
                        var autoSplice = info.Data;
                        if (autoSplice != null)
                        {
                            // The stored info becomes the base that OnApplyMutiScreen passes to
                            // BuildAutoSpliceSetRequest. Until a load succeeds, apply builds from
                            // whatever this property held before.
                            this.LastAutoSpliceManageInfo = autoSplice;
                            var playControlService = PlayControlService.Instance;
                            this.IsLegacySplice = playControlService.IsAutoSpliceLegacyProtocol(autoSplice);
                            this.IsSpliceSlaveDevice = playControlService.IsAutoSpliceSlaveDevice(autoSplice);
                            // The legacy protocol exposes only an on/off Enable flag; newer
                            // devices report a splice mode, which is normalized before being
                            // bound.
                            if (this.IsLegacySplice)
                            {
                                this.IsMutiScreenOpen = autoSplice.Enable;
                            }
                            else
                            {
                                this.SelectedSpliceMode = playControlService.NormalizeAutoSpliceMode(autoSplice.SpliceMode);
                            }

                            // Direction 0 and 1 map to the two direction flags, and Mode 0 and 1
                            // to amount or width; any other value leaves both flags of that pair
                            // false.
                            this.IsChecked_LeftToRight = (autoSplice.Info.Direction == 0);
                            this.IsChecked_RightToLeft = (autoSplice.Info.Direction == 1);
                            this.IsChecked_Amount = (autoSplice.Info.Mode == 0);
                            this.IsChecked_Width = (autoSplice.Info.Mode == 1);
                            ApplyMutiScreenWidthLimitsFromDevice(autoSplice);

                            // Every step of the chain is null-propagated, so
                            // CalculateMutiScreenMaxAmount may receive null when the HDMI config
                            // is absent.
                            var maxNum = autoSplice.Info.SpliceHdmiConfig?.AutospliceHdmiConfig?.MaxNum;
                            this.MaxAmount = CalculateMutiScreenMaxAmount(maxNum);
                            this.WidthStringTips = string.Format(ResourceDictionaryManager.GetResource("PlayControl_MutiScreenCountFormat"), MaxAmount);

                            // A ScreenWidth of zero or below is replaced by 1 to avoid dividing by
                            // zero. Amount is then TotalLength clamped to MaxAmount.
                            int screenW = this.ScreenWidth > 0 ? this.ScreenWidth : 1;
                            // Integer division truncates: TotalLength 5000 with ScreenWidth 1920
                            // gives 2. The next two lines clamp the result to the range 1 to
                            // MaxAmount, so 0 becomes 1 and a value above MaxAmount becomes
                            // MaxAmount.
                            Amount = autoSplice.Info.TotalLength / screenW;
                            Amount = Amount < 1 ? 1 : Amount;
                            Amount = Amount > this.MaxAmount ? this.MaxAmount : Amount;
                            // Width is derived from the same TotalLength but limited by
                            // ClampMutiScreenWidth instead of by MaxAmount.
                            Width = ClampMutiScreenWidth(autoSplice.Info.TotalLength);
                        }
                        else
                        {
                            // A successful response with null Data is only logged; no error flag
                            // or message is set.
                            NLogHelper.LogDebug("获取多屏拼接返回对象为空");
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug("获取单机播放失败");
                        this.IsMutiScreenError = true;
                        // Code -1004 shows the no-response text; any other failure, including a
                        // null info, shows the response-error text.
                        if (info?.Code == -1004)
                        {
                            this.MutiScreenErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                        }
                        else
                        {
                            this.MutiScreenErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                        }
                    }

                    // On every path, loading is cleared and display properties are re-notified.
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
            // Only the upper bound of Amount is enforced here, and Width is clamped again, before
            // the request is built from the last loaded info merged with the current UI state.
            if (Amount > MaxAmount)
            {
                this.Amount = this.MaxAmount;
            }
            this.Width = ClampMutiScreenWidth(this.Width);

            var manageInfo = PlayControlService.Instance.BuildAutoSpliceSetRequest(
                LastAutoSpliceManageInfo,
                CollectAutoSpliceUiState());

            // The button is disabled and spinning during the call;
            // RefreshMutiScreenApplyButtonEnabled recomputes its state on both outcomes.
            this.IsMutiScreenBtnEnabled = false;
            this.IsMutiScreenBtnRotating = true;
            PlayControlService.Instance.SetAutoSpliceInfo(manageInfo, (info) =>
            {
                // The callback starts a task that then blocks on a synchronous dispatcher Invoke,
                // so all state changes and messages below run on the UI thread.
                Task.Factory.StartNew(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.IsMutiScreenBtnRotating = false;
                        var success = info != null && info.IsSuccess;
                        // Two tracking events are recorded per apply. Legacy devices choose enable
                        // or disable from IsMutiScreenOpen; other devices treat mode 0 as disable
                        // and any other mode as enable.
                        TrackPc(IsLegacySplice ? (IsMutiScreenOpen ? TerminalControlOperationType.EnableMultiScreenSplice : TerminalControlOperationType.DisableMultiScreenSplice) : (SelectedSpliceMode == 0 ? TerminalControlOperationType.DisableMultiScreenSplice : TerminalControlOperationType.EnableMultiScreenSplice), success, "", info?.OriginalMessage ?? string.Empty);
                        TrackPc(TerminalControlOperationType.InputPlaySettings, success, BuildInputPlaySettingsTrackingValue(), info?.OriginalMessage ?? string.Empty);


                        if (success)
                        {
                            // On success, the sent request becomes the new base for the next
                            // apply. It first inherits IsMasterDevice from the previous info,
                            // which is null when there was none.
                            manageInfo.IsMasterDevice = LastAutoSpliceManageInfo?.IsMasterDevice;
                            LastAutoSpliceManageInfo = manageInfo;
                            NLogHelper.LogDebug("设置多屏拼接成功:");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_MutiScreenSetSuccessTip"), ResultType.Success);
                            RefreshMutiScreenApplyButtonEnabled();
                            return;
                        }

                        RefreshMutiScreenApplyButtonEnabled();
                        NLogHelper.LogDebug("设置多屏拼接失败");
                        // As in loading, code -1004 maps to the timeout text and every other
                        // failure to the error-code text.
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
    }
}
