/*
 * Backs the About Screen card for one device, showing its serial number, IP, resolution, disk
 * usage, CPU and memory usage, ambient brightness and a ticking run time. When an online,
 * logged-in device model arrives, OnUpdateDeviceModel moves the WebSocket U-disk handlers from the
 * old serial number to the new one. It then fires asynchronous PlayControlService queries whose
 * callbacks fill the bound properties. A one-second DispatcherTimer adds elapsed local time to the
 * run time the device reported, and U-disk mount or remount messages adjust or re-query the
 * storage totals. OnUnLoad stops the timer and removes the handlers.
 */
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.PlayControl.Model;
using Brireria.Core.Device.Control.ServerConfig.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.ViewModel.Home;
using NodaTime;
using System;
using System.Text;
using System.Windows;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    /// <summary>
    /// 设备详情
    /// </summary>
    public class AboutScreenSettingItemViewModel : AbsSettingItemViewModel
    {
        /// <summary>
        /// These tags are passed to both register and unregister, so removal targets only the
        /// handlers this view model added for a serial number.
        /// </summary>
        private const string UdiskMountWsTag = "AboutScreen_udisk_mount";
        private const string UdiskRemountWsTag = "AboutScreen_udisk_remount";
        /// <summary>
        /// _startTime is the local clock time at which the device run time was last received, and
        /// seconds holds that run time in whole seconds. The timer tick combines the two and does
        /// nothing while either one is unset.
        /// </summary>
        private DateTime _startTime;
        private System.Windows.Threading.DispatcherTimer _updateDispatcherTimer = null;
        /// <summary>
        /// This is set on every device update. The next monitor_udisk_mount message only clears it
        /// and is otherwise ignored, because a full storage query has just been issued for the new
        /// device.
        /// </summary>
        private bool isDeviceChangedStorage;
        private long seconds;
        #region DataContext
        public brireria.Core.Device.Model.Device.DeviceModel Device { get; set; }
        /// <summary>
        /// The total starts at 1 so the Percent calculation has a non-zero divisor before any
        /// storage info arrives.
        /// </summary>
        private double _totalDiskCapacity = 1;
        private double _usedDiskCapacity = 0;
        /// <summary>
        /// 已经使用的磁盘容量
        /// </summary>
        public double UsedDiskCapacity
        {
            get
            {
                return _usedDiskCapacity;
            }
            set
            {
                _usedDiskCapacity = value;
                // Percent is rounded to two decimals before scaling, so it moves in whole-percent
                // steps. For example, 1 used of 3 total gives 0.333, which rounds to 0.33 and is
                // shown as 33. Both setters recompute it, so whichever of the two changes last
                // sets the value.
                Percent = Math.Round(_usedDiskCapacity / _totalDiskCapacity, 2) * 100;
                RaisePropertyChanged(nameof(UsedDiskCapacity));
            }
        }
        /// <summary>
        /// 磁盘总容量
        /// </summary>
        public double TotalDiskCapacity
        {
            get
            {
                return _totalDiskCapacity;
            }
            set
            {
                _totalDiskCapacity = value;
                Percent = Math.Round(_usedDiskCapacity / _totalDiskCapacity, 2) * 100;
                RaisePropertyChanged(nameof(TotalDiskCapacity));
            }
        }

        private double _percent = 0;
        /// <summary>
        /// 磁盘使用率
        /// </summary>
        public double Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                RaisePropertyChanged(nameof(Percent));
            }
        }

        private long _runTimeSeconds = 0;
        /// <summary>
        /// 运行时间
        /// </summary>
        public long RunTimeSeconds
        {
            get
            {
                return _runTimeSeconds;
            }
            set
            {
                _runTimeSeconds = value;
                RaisePropertyChanged(nameof(RunTimeSeconds));
            }
        }

        private int? _CPUUsage = 0;
        /// <summary>
        /// CPU使用率
        /// </summary>
        public int? CPUUsage
        {
            get => _CPUUsage;
            set
            {
                _CPUUsage = value;
                RaisePropertyChanged(nameof(CPUUsage));
            }
        }

        private double? _memoryUsage = 0;
        /// <summary>
        /// 内存使用率
        /// </summary>
        public double? MemoryUsage
        {
            get => _memoryUsage;
            set
            {
                _memoryUsage = value;
                RaisePropertyChanged(nameof(MemoryUsage));
            }
        }

        private double? _environmentBrightness = 0;
        /// <summary>
        /// 亮度传感器
        /// </summary>
        public double? EnvironmentBrightness
        {
            get => _environmentBrightness;
            set
            {
                _environmentBrightness = value;
                RaisePropertyChanged(nameof(EnvironmentBrightness));
            }
        }

        private string _sn;
        /// <summary>
        /// SN
        /// </summary>
        public string Sn
        {
            get => _sn;
            set
            {
                _sn = value;
                RaisePropertyChanged(nameof(Sn));
            }
        }

        private string _ip;
        /// <summary>
        /// IP
        /// </summary>
        public string Ip
        {
            get => _ip;
            set
            {
                _ip = value;
                RaisePropertyChanged(nameof(Ip));
            }
        }

        private string _resolution;
        /// <summary>
        /// 分辨率
        /// </summary>
        public string Resolution
        {
            get => _resolution;
            set
            {
                _resolution = value;
                RaisePropertyChanged(nameof(Resolution));
            }
        }

        #endregion

        #region Command
        /// <summary>
        /// A new DelegateCommand is built on every read of this property, and it can always
        /// execute.
        /// </summary>
        public System.Windows.Input.ICommand CopySnCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCopySnCommand, arg => true);
        private void OnCopySnCommand(object obj)
        {
            try
            {
                // Clipboard access is marshalled to the WPF UI thread, which is an STA thread as
                // the clipboard requires. A null or empty Sn copies nothing.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(Sn))
                    {
                        Clipboard.SetText(Sn);
                    }
                });
            }
            catch (Exception e)
            {
                NLogHelper.LogError("复制到剪贴板失败" + e.ToString());
            }
            finally
            {
                UI.Common.View.ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_CopyClipboard"), Common.Enum.ResultType.SuccessfulOperation);
                NLogHelper.LogError("复制到剪贴板");
            }
        }

        /// <summary>
        /// This follows the same pattern as the serial number copy, applied to Ip.
        /// </summary>
        public System.Windows.Input.ICommand CopyIpCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCopyIpCommand, arg => true);
        private void OnCopyIpCommand(object obj)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(Ip))
                    {
                        Clipboard.SetText(Ip);
                    }
                });
            }
            catch (Exception e)
            {
                NLogHelper.LogError("复制到剪贴板失败" + e.ToString());
            }
            finally
            {
                UI.Common.View.ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_CopyClipboard"), Common.Enum.ResultType.SuccessfulOperation);
                NLogHelper.LogError("复制到剪贴板");
            }
        }
        #endregion
        public AboutScreenSettingItemViewModel()
        {
            _updateDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            _updateDispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            // The tick stays inert until a device info reply sets both seconds and _startTime. For
            // example, a RunningTime of 3,600,000 ms gives seconds 3600, and 5 s after _startTime
            // the tick sets RunTimeSeconds to 3605.
            _updateDispatcherTimer.Tick += (s, e) => {
                if (seconds > 0)
                {
                    if (_startTime != default(DateTime))
                    {
                        RunTimeSeconds = seconds + (long)(DateTime.Now - _startTime).TotalSeconds;
                    }
                }
            };
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.AboutScreen;
        }

        public override void OnUnLoad()
        {
            // The timer is stopped and the handlers are unregistered before base unloading, so
            // neither the timer nor U-disk messages keep updating this view model.
            _updateDispatcherTimer.Stop();
            UnregisterUdiskWebSocketTopics(Sn);
            base.OnUnLoad();
        }

        protected override void OnUpdateDeviceModel(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        {
            // Only online, logged-in devices are queried. Any other status leaves the displayed
            // values and subscriptions as they were.
            if (deviceModel != null && deviceModel.Status == brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged)
            {
                // The timer stops first so the run time stays frozen until the new device's run
                // time is known.
                _updateDispatcherTimer.Stop();
                this.isDeviceChangedStorage = true;
                // The old serial number is kept so its handlers can be removed after Sn switches.
                // Unregistering before InitPermanentSubscribes also means that re-selecting the
                // same device does not leave two sets of handlers.
                var previousSn = this.Sn;
                Device = deviceModel;
                Sn = Device.Sn;
                this.UnregisterUdiskWebSocketTopics(previousSn);
                Ip = Device.IpAddress;
                Resolution = Device.Width.ToString() + "*" + Device.Height.ToString();
                // Handlers are registered for the new Sn before the storage query. Because
                // isDeviceChangedStorage was set above, the first mount message that follows is
                // skipped.
                InitPermanentSubscribes();
                GetStorageInfo();
                //获取设备信息
                Brireria.Bll.Device.Control.PlayControlService.Instance.GetDeviceInfo(result => {
                    if (result != null && result.IsSuccess)
                    {
                        if (result.Data != null && result.Data.RunningInfo != null)
                        {
                            // The device reports milliseconds, and integer division drops the
                            // remainder, so 3,600,999 becomes 3600.
                            seconds = result.Data.RunningInfo.RunningTime / 1000;
                        }
                        // Missing running info shows zero and leaves the timer stopped, while a
                        // failed or null reply changes nothing at all.
                        if (result.Data == null || result.Data.RunningInfo == null)
                        {
                            RunTimeSeconds = 0;
                        }
                        else
                        {
                            // The reply time becomes the base for the timer's elapsed-time
                            // addition.
                            _startTime = DateTime.Now;
                            NLogHelper.LogDebug("获取设备运行信息成功");
                            _updateDispatcherTimer.Start();
                        }                  
                    }

                });
                //CPU使用率
                GetCPUUsage();
                //获取内存信息
                GetMemoryInfo();
                //环境亮度
                GetEnvironmentBrightnessInfo();
            }
        }

        /// <summary>
        /// 获取环境亮度信息
        /// </summary>
        private void GetEnvironmentBrightnessInfo()
        {
            // Any failed or empty reply sets the value to null instead of keeping the previous
            // device's reading.
            Brireria.Bll.Device.Control.PlayControlService.Instance.GetEnvironmentBrightness(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug("获取环境亮度信息成功");
                    EnvironmentBrightness = Convert.ToDouble(result.Data.Value);
                }
                else
                {
                    EnvironmentBrightness = null;
                    NLogHelper.LogDebug("获取环境亮度信息失败");
                }
            });
        }

        /// <summary>
        /// 获取内存信息
        /// </summary>
        private void GetMemoryInfo()
        {
            // As with brightness, a failed or empty reply clears the value to null.
            Brireria.Bll.Device.Control.PlayControlService.Instance.GetMemoryInfo(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug("获取内存信息成功");
                    MemoryUsage = result.Data.Value;
                }
                else
                {
                    MemoryUsage = null;
                    NLogHelper.LogDebug("获取内存信息失败");
                }
            });
        }

        /// <summary>
        /// 获取CPU使用率
        /// </summary>
        private void GetCPUUsage()
        {
            Brireria.Bll.Device.Control.PlayControlService.Instance.GetCPUUsage(result =>
            {
                // A successful reply with null Data yields null, and values above 100 are clamped,
                // so a reading of 104 shows as 100.
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug("获取设备CPU信息成功");
                    // CPU可能会出现超出100但长时间监控未出现过 LED显示为100 不再屏蔽的情况
                    CPUUsage = result.Data?.Value > 100 ? 100 : result.Data?.Value;
                }
                else
                {
                    CPUUsage = null;
                    NLogHelper.LogDebug("获取设备CPU信息失败");
                }
            });
        }

        /// <summary>
        /// 获取存储信息
        /// </summary>
        private void GetStorageInfo()
        {
            // The fields are zeroed directly so that Percent is not recomputed from a zero total.
            // Each storage entry is then added through the setters, total before used, so the used
            // setter divides by the updated total. For example, entries of 64 with 16 free and 32
            // with 32 free give a total of 96, used 48 and Percent 50. A failed reply keeps the
            // previous totals.
            Brireria.Bll.Device.Control.PlayControlService.Instance.GetStorageInfo(result => {
                if (result != null && result.IsSuccess  && result.Data != null)
                {
                    _totalDiskCapacity = 0;
                    _usedDiskCapacity = 0;
                    NLogHelper.LogDebug("获取存储信息成功");
                    // 当机器支持插拔U盘时返回多个存储信息
                    foreach (var item in result.Data.StorageInfos)
                    {
                        TotalDiskCapacity += item.DiskTotalSize;
                        UsedDiskCapacity += item.DiskTotalSize - item.DiskAvailableSize;
                    }
                }                
            });
        }

        private void UnregisterUdiskWebSocketTopics(string sn)
        {
            // InitPermanentSubscribes registers nothing for an empty serial number, so there is
            // nothing to remove.
            if (string.IsNullOrEmpty(sn))
            {
                return;
            }
            var wsManager = WebSocketManager.Instance;
            wsManager.UnregisterTopicHandler(sn, MessageTopic.monitor_udisk_mount, UdiskMountWsTag);
            wsManager.UnregisterTopicHandler(sn, MessageTopic.monitor_udisk_remount, UdiskRemountWsTag);
        }

        private void InitPermanentSubscribes()
        {
            if (string.IsNullOrEmpty(Sn))
            {
                return;
            }

            // Registration uses this snapshot of Sn.
            var sn = Sn;
            var wsManager = WebSocketManager.Instance;

            // Mount messages arrive as UTF-8 JSON. The payload's total and used sizes are added at
            // once for an immediate update, and then GetStorageInfo re-queries and, if it
            // succeeds, replaces the sums with the device's full figures.
            wsManager.RegisterTopicHandler(sn, MessageTopic.monitor_udisk_mount, true, (topic, sn, data) => {
                // Messages for any other topic are ignored.
                if (topic != MessageTopic.monitor_udisk_mount.ToString())
                {
                    return;
                }
                if (isDeviceChangedStorage)
                {
                    isDeviceChangedStorage = false;
                    return;
                }
                var msg = Encoding.UTF8.GetString(data.Span);
                NLogHelper.LogDebug("收到消息:" + msg);
                var message = iJsonConvert.DeserializeObject<WSMessage<WSUdiskMount>>(msg);
                NLogHelper.LogDebug($"收到消息:{message}");
                var udiskMount = message?.data;
                if (udiskMount != null)
                {
                    // 增减U盘，实时累计总容量和已用容量
                    TotalDiskCapacity += udiskMount.TotalSize;
                    UsedDiskCapacity += udiskMount.TotalSize - udiskMount.FreeSize;
                }

                GetStorageInfo();
            }, tag: UdiskMountWsTag);

            // Remount messages leave the capacity counters alone. They publish
            // DEVICE_UDISK_MOUNT_STATUS_CHANGED with the handler's sn on MessageCenter at DataBind
            // priority, and then re-query storage.
            wsManager.RegisterTopicHandler(sn, MessageTopic.monitor_udisk_remount, false, (topic, sn, data) => {
                if (topic != MessageTopic.monitor_udisk_remount.ToString())
                {
                    return;
                }

                var message = iJsonConvert.DeserializeObject<WSMessage<WSUdiskRemount>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{message}");
                var udiskMount = message?.data;
                if (udiskMount != null)
                {
                    NLogHelper.LogDebug($"收到消息monitor_udisk_remount:{iJsonConvert.SerializeObject(udiskMount, Newtonsoft.Json.Formatting.Indented)}");
                    if (!string.IsNullOrEmpty(sn))
                    {
                        MessageCenter.Instance.Publish("DEVICE_UDISK_MOUNT_STATUS_CHANGED",
                            new MessageEventArgs("DEVICE_UDISK_MOUNT_STATUS_CHANGED", sn),
                            System.Windows.Threading.DispatcherPriority.DataBind);
                    }
                }
                // The storage re-query runs even when the payload did not deserialize.
                GetStorageInfo();
            }, tag: UdiskRemountWsTag);
        }
    }
}
