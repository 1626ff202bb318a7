/*
 * Holds one device's screenshot state for binding and for the screenshot service. Websocket
 * updates fill caches for source, play type and region play list, and the readiness flags gate
 * when a screenshot may start. Images and tooltips are set through SetScreenShotState and
 * SetImage, and SetImage decodes bytes on the UI dispatcher. A manual screenshot goes through
 * OnManualScreenShot, which drives ScreenShotProcessState; a Failed value starts a cancellable
 * 3-second timer that drops the state back to None unless it changes first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using static Brireria.Base.Log.NLogHelper;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device
{
    public class DeviceModelScreenShotInfo : ViewModelBase
    {
        #region Websocket状态, tips: 某些字段暂时没有用, 先预留
        
        /// <summary>
        /// Backing fields for the websocket caches below; the region list stays null until a
        /// non-empty list arrives.
        /// </summary>
        private int? _cachedPlayEventPlayType;
        private List<int> _cachedRegionPlayListFromWebSocket;
        private bool _hasReceivedRegionPlayListFromWebSocket;

        public string LastSourceNameFromWebSocket { get; private set; } = string.Empty;
        
        public bool IsInternalSource { get; set; } = true;

        public DeviceModelScreenShotInfo()
        {
            LogDebug(LogModuleType.DeviceScreenShot, $"{Sn} Create DeviceModelScreenShotInfo {GetHashCode()}");
        }
        /// <summary>
        /// The finalizer cancels and disposes any pending Failed-state timer source.
        /// </summary>
        ~DeviceModelScreenShotInfo()
        {
            StopMonitoringFailedState();
        }

        /// <summary>
        /// Only UpdateSourceFromWebSocket and MarkSourceConditionReady set this, and nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool IsSourceConditionReady { get; private set; }

        /// <summary>
        /// Only MarkPlayConditionReady sets this, and it is never reset here.
        /// </summary>
        public bool IsPlayConditionReady { get; private set; }

        
        /// <summary>
        /// 截图条件是否已经准备好
        /// 实际上是检查 SourceState, RegionPlayList 的条件是否已经确定, 才开始截图
        /// </summary>
        public bool AreScreenshotConditionsReady => 
            IsSourceConditionReady && IsPlayConditionReady;
        
        /// <summary>
        /// 设备Sn
        /// </summary>
        public string Sn { get; set; }

        /// <summary>
        /// 是否收到过时间最新的 SourceStateFromWS 的状态
        /// </summary>
        public bool HasReceivedSourceStateFromWebSocket { get; private set; }

        /// <summary>
        /// 最新 SourceState WS 更新时间
        /// </summary>
        public DateTime? LastSourceStateWsAt { get; private set; }

        /// <summary>
        /// 最新 PlayEventPlayType websocket 更新时间
        /// </summary>
        public DateTime? LastPlayEventWsAt { get; private set; }

        /// <summary>
        /// 最新 RegionPlayList websocket 更新时间
        /// </summary>
        public DateTime? LastRegionPlayWsAt { get; private set; }

        /// <summary>
        /// 缓存的当前 PlayType, 直接从websocket缓存而来, 后续Tick处理时, 直接使用缓存
        /// </summary>
        public int? CachedPlayEventPlayType
        {
            get => _cachedPlayEventPlayType;
            // LastPlayEventWsAt moves only when SetProperty reports a change, so repeating the
            // same play type leaves the timestamp where it was.
            set
            {
                if (SetProperty(ref _cachedPlayEventPlayType, value))
                {
                    LastPlayEventWsAt = DateTime.Now;
                }
            }
        }
        
        /// <summary>
        /// 缓存的制播列表（ContentId 集合，长度为亭号区域数量）
        /// </summary>
        public IReadOnlyList<int> CachedRegionPlayListFromWebSocket => _cachedRegionPlayListFromWebSocket;
        
        /// <summary>
        /// UpdateRegionPlayListFromWebSocket sets this to true on every call, including calls with
        /// an empty or null list.
        /// </summary>
        public bool HasReceivedRegionPlayListFromWebSocket
        {
            get => _hasReceivedRegionPlayListFromWebSocket;
            set => SetProperty(ref _hasReceivedRegionPlayListFromWebSocket, value);
        }

        /// <summary>
        /// 缓存当前制播列表（ContentId 集合），并同步更新 RegionPlayList 条件状态
        /// </summary>
        public void UpdateRegionPlayListFromWebSocket(List<int> regionPlayList)
        {
            // Receipt and timestamp are recorded before the change checks, so they update even
            // when the list turns out to be unchanged.
            HasReceivedRegionPlayListFromWebSocket = true;
            LastRegionPlayWsAt = DateTime.Now;

            // Null and empty lists both become null, and a non-empty list is copied so later
            // changes to the caller's list do not alter the cache.
            var next = regionPlayList is { Count: > 0 }
                ? new List<int>(regionPlayList)
                : null;

            // Going from no list to no list changes nothing, so no notification is raised.
            if (_cachedRegionPlayListFromWebSocket == null && next == null)
                return;

            // Element-wise comparison: a cache of [3,5] followed by [3,5] returns here, while
            // [3,5] followed by [5,3] or by null is stored and notified.
            if (_cachedRegionPlayListFromWebSocket != null 
                && next != null
                && _cachedRegionPlayListFromWebSocket.SequenceEqual(next))
                return;

            _cachedRegionPlayListFromWebSocket = next;
            // 制播列表内容在处理结果判定时会直接读取缓存
            // 如果这里没有变化也触发通知，投屏服务可能停在旧的等待态，直到下一次无关刷新触发。
            RaisePropertyChanged(nameof(CachedRegionPlayListFromWebSocket));
        }

        /// <summary>
        /// 缓存当前 SourceState 状态，后续 Tick 处理流程将基于此缓存更新状态
        /// </summary>
        public void UpdateSourceFromWebSocket(bool isInternalSource, string sourceName = "")
        {
            // The first websocket report marks the source condition ready; later reports only
            // refresh the cached values and timestamp.
            IsInternalSource = isInternalSource;
            IsSourceConditionReady = true;
            HasReceivedSourceStateFromWebSocket = true;
            LastSourceStateWsAt = DateTime.Now;
            LastSourceNameFromWebSocket = sourceName;
        }

        /// <summary>
        /// 标记用户主动刷新图片的场景下, sourceState 的状态已经确定, 可以开始截图了.
        /// </summary>
        public void MarkSourceConditionReady()
        {
            // Used when the user refreshes by hand, where no websocket source report is awaited.
            IsSourceConditionReady = true;
        }

        public void MarkPlayConditionReady()
        {
            IsPlayConditionReady = true;
        }
        
        #endregion

        #region 设备截图服务使用的字段(服务层并不是线程安全的)
        
        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceStatus DeviceStatus { get; set; }

        /// <summary>
        /// 设备
        /// </summary>
        public DeviceModel DeviceModel { get; set; }

        private string _name;
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// 截图图片
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _image;
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }
        
        /// <summary>
        /// 提示内容
        /// </summary>
        private string _screenShotToolTip = string.Empty;
        public string ScreenShotToolTip
        {
            get => _screenShotToolTip;
            set => SetProperty(ref _screenShotToolTip, value);
        }
        
        /// <summary>
        /// 主界面截图状态
        /// </summary>
        private ScreenShotState _screenShotState = ScreenShotState.None;
        public ScreenShotState ScreenShotState
        {
            get => _screenShotState;
            set => SetProperty(ref _screenShotState, value);
        }

        /// <summary>
        /// Default is None, so a first transition into Failed starts the timer.
        /// </summary>
        private ScreenShotProcessState _screenShotProcessState = ScreenShotProcessState.None;
        public ScreenShotProcessState ScreenShotProcessState
        {
            get => _screenShotProcessState;
            set
            {
                // The old value is captured before SetProperty so that real transitions into or
                // out of Failed can be told apart; Failed to Failed does not restart the timer.
                var oldValue = _screenShotProcessState;
                SetProperty(ref _screenShotProcessState, value);
                
                // 监听Failed状态变化
                if (value == ScreenShotProcessState.Failed && oldValue != ScreenShotProcessState.Failed)
                {
                    StartMonitoringFailedState();
                }
                else if (oldValue == ScreenShotProcessState.Failed && value != ScreenShotProcessState.Failed)
                {
                    StopMonitoringFailedState();
                }
            }
        }

        /// <summary>
        /// Source for the pending Failed-state timer; null when no timer is running.
        /// </summary>
        private System.Threading.CancellationTokenSource _failedStateCts;

        private void StartMonitoringFailedState()
        {
            // 取消之前的Task
            StopMonitoringFailedState();
            
            // Each Failed entry gets a fresh source, so cancelling one timer never touches a later
            // one.
            _failedStateCts = new System.Threading.CancellationTokenSource();
            var token = _failedStateCts.Token;

            // ContinueWith without options also runs when the delay is cancelled, which is why the
            // token is checked before acting.
            _ = System.Threading.Tasks.Task.Delay(3000, token)
                .ContinueWith(_ =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    
                    CheckScreenShotProcessState();
                }, System.Threading.Tasks.TaskScheduler.Default);
        }
        
        /// <summary>
        /// Runs on a thread-pool thread after the 3-second delay.
        /// </summary>
        private void CheckScreenShotProcessState()
        {
            // 检查是否还是Failed状态
            if (ScreenShotProcessState == ScreenShotProcessState.Failed)
            {
                // 确保在UI线程执行
                if (System.Windows.Application.Current != null)
                {
                    // The state is checked again inside the dispatcher call because it may have
                    // left Failed between the first check and the marshal to the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (ScreenShotProcessState == ScreenShotProcessState.Failed)
                        {
                            OnFailedStateDurationExceeded();
                        }
                    });
                }
                else
                {
                    // 如果没有UI线程，直接执行
                    if (ScreenShotProcessState == ScreenShotProcessState.Failed)
                    {
                        OnFailedStateDurationExceeded();
                    }
                }
            }
        }

        private void StopMonitoringFailedState()
        {
            _failedStateCts?.Cancel();
            _failedStateCts?.Dispose();
            _failedStateCts = null;
        }

        /// <summary>
        /// Setting None here goes through the setter, which sees a Failed to None transition and
        /// disposes the timer source.
        /// </summary>
        private void OnFailedStateDurationExceeded()
        {
            LogDebug(LogModuleType.DeviceScreenShot, Sn + " ScreenShotProcessState has been in Failed state for 3 seconds");
            ScreenShotProcessState = ScreenShotProcessState.None;
        }

        // 在拖动主窗口会触发排序机制而导致Content/ItemSource的设置, 这里需要持久化
        private DateTime? _screenShotTime;
        public DateTime? ScreenShotTime
        {
            get => _screenShotTime;
            set => SetProperty(ref _screenShotTime, value);
        }

        /// <summary>
        /// 根据不同截图状态，设置展示图片
        /// </summary>
        public void SetScreenShotState(ScreenShotState screenShotState, byte[] source = null, string outsideSourceName = "")
        {
            // Once the device model reports Offline, only an Offline state is accepted; any other
            // state is ignored until the device status changes.
            if (screenShotState != ScreenShotState.Offline && DeviceModel is { Status: DeviceStatus.Offline })
            {
                return;
            }

            ScreenShotState = screenShotState;
            // OutsideSource shows the caller-supplied source name instead of a localized resource
            // string.
            ScreenShotToolTip = screenShotState switch
            {
                ScreenShotState.Offline => ResourceDictionaryManager.GetResource("ScreenShotText_Offline"),
                ScreenShotState.LogOut => ResourceDictionaryManager.GetResource("ScreenShotText_LogOut"),
                ScreenShotState.VersionLow => ResourceDictionaryManager.GetResource("ScreenShotText_VersionLow"),
                ScreenShotState.OutsideSource => outsideSourceName,
                ScreenShotState.NoProgramPlay => ResourceDictionaryManager.GetResource("ScreenShotText_NoProgramPlay"),
                ScreenShotState.None => string.Empty,
                _ => string.Empty
            };

            // The image is replaced only for states where IsScreenShot() is true and bytes were
            // given; otherwise the timestamp is cleared and the previous Image is left as it was.
            if ((screenShotState.IsScreenShot() && source != null))
            {
                SetImage(source);
            }
            else
            {
                ScreenShotTime = null;
            }
        }

        public void UpdateLanguage()
        {
            // Only resource-backed tooltips are reloaded; OutsideSource and other states keep
            // their current text, since it does not come from a resource.
            ScreenShotToolTip = ScreenShotState switch
            {
                ScreenShotState.Offline => ResourceDictionaryManager.GetResource("ScreenShotText_Offline"),
                ScreenShotState.LogOut => ResourceDictionaryManager.GetResource("ScreenShotText_LogOut"),
                ScreenShotState.VersionLow => ResourceDictionaryManager.GetResource("ScreenShotText_VersionLow"),
                ScreenShotState.NoProgramPlay => ResourceDictionaryManager.GetResource("ScreenShotText_NoProgramPlay"),
                _ => ScreenShotToolTip
            };
        }

        /// <summary>
        /// 更新截图时间，并设置文件图片
        /// </summary>
        public void SetImage(byte[] source)
        {
            // Work is passed to TaskAsyncHelper.ToUiDispatcher so the bitmap and the bound
            // properties are created there.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                ScreenShotTime = DateTime.Now;

                var image = new System.Windows.Media.Imaging.BitmapImage();
                // A null source makes the MemoryStream constructor throw; SetScreenShotState only
                // calls this with non-null bytes.
                using var ms = new MemoryStream(source);

                image.BeginInit();
                // OnLoad reads all bytes during EndInit, so the stream can be disposed when the
                // lambda ends without breaking the image.
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                image.Freeze(); // 冻结图片，提升性能（线程安全）
                Image = image;
                LogInfo(LogModuleType.DeviceScreenShot, $"{Sn} [Screenshot] SetImage state={ScreenShotState} time={ScreenShotTime:yyyy-MM-dd HH:mm:ss} bytes={source.Length}");
            });
        }

        #endregion

        #region 手动截图

        public async System.Threading.Tasks.Task<bool> OnManualScreenShot()
        {
            // Processing is set before awaiting the service, so the caller sees the state change
            // while the request runs.
            ScreenShotProcessState =  ScreenShotProcessState.Processing;
            var (isCanceled, isSuccess) =
                await BatchGetScreenShotService.Instance.GetScreenShot(this);
            LogInfo(LogModuleType.DeviceScreenShot, $"{Sn} OnManualScreenShot isCanceled:{isCanceled} isSuccess:{isSuccess}");
            
            // A cancelled request returns to None without going through Failed, so the 3-second
            // reset timer does not start.
            if (isCanceled)
            {
                ScreenShotProcessState =  ScreenShotProcessState.None;
                return false;
            }

            if (isSuccess)
            {
                ScreenShotProcessState =  ScreenShotProcessState.Success;
                return true;
            }

            // 展示失败相关的截图状态
            ScreenShotProcessState =  ScreenShotProcessState.Failed;
            // Setting Failed just above starts the 3-second timer, which moves the state back to
            // None unless another value is set first.
            return false;
        }

        #endregion
    }
}
