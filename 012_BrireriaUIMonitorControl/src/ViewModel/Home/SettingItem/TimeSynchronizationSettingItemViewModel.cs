/*
 * Drives the time synchronization tile of a device. On each device update it asks
 * TimeManagerService for the correct time configuration and turns the answer into a status text
 * key, an error flag and a mode image. After the first answer or failure it registers a WebSocket
 * handler for CorrectTimeInfoNtfy on the device serial, so pushed updates pass through the same
 * OnGetCorrectInfoSuccess. A QuickConfigImportResultChanged message for the same serial triggers a
 * fresh query. The stored resource keys let LanguageChanged translate the texts again, and
 * OnUnLoad removes both subscriptions.
 */
using System;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;
using Base.MessageCenter;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class TimeSynchronizationSettingItemViewModel : AbsSettingItemViewModel
    {
        /// <summary>
        /// Every register and unregister call in this class passes this same tag for the serial and
        /// topic.
        /// </summary>
        private const string WsHandlerTag = "TimeSynchronizationSettingItemViewModel";
        private const string TitleResourceName = "Control_TimeSynchronization";
        /// <summary>
        /// Resource keys are kept rather than texts, so LanguageChanged can translate the current
        /// status and tooltip again after a language switch.
        /// </summary>
        private string _currentStatusDescKey = string.Empty;
        private string _currentTimeSynchronizationModeToolTipTextKey = string.Empty;
        /// <summary>
        /// Holds the device whose serial the WebSocket handler was registered under, so the same
        /// serial is used when unregistering.
        /// </summary>
        private DeviceModel? _currentDeviceModel;
        /// <summary>
        /// Set once the first answer or failure has registered the WebSocket handler. It is reset
        /// on each device update so the next answer registers for the new device.
        /// </summary>
        private bool _isSubscribed;

        public TimeSynchronizationSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            // Stays true until the first query returns through OnGetCorrectInfoSuccess or
            // OnGetFailed.
            IsLoading = true;
            RegisterLanguageChangedHandler(LanguageChanged);
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // Unsubscribing first keeps repeated OnLoaded calls from adding the handler twice.
            MessageCenter.Instance.Unsubscribe("QuickConfigImportResultChanged", OnQuickConfigImportResultChanged);
            MessageCenter.Instance.Subscribe(
                "QuickConfigImportResultChanged",
                OnQuickConfigImportResultChanged,
                false,
                DispatcherPriority.DataBind,
                MessageDispatchMode.Async);
        }

        /// <summary>
        /// Re-reads all three texts from their keys; only the status and tooltip keys change over
        /// time.
        /// </summary>
        private void LanguageChanged(object? sender, LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
            TimeSynchronizationModeToolTipText = ResourceDictionaryManager.GetResource(_currentTimeSynchronizationModeToolTipTextKey);
        }

        /// <summary>
        /// Drops the handler for the previous device and clears _isSubscribed before querying. The
        /// handler is then registered for amt only once this query answers or fails.
        /// </summary>
        protected override void OnUpdateDeviceModel(DeviceModel? deviceModel)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            if (_currentDeviceModel != null)
            {
                WebSocketManager.Instance.UnregisterTopicHandler(_currentDeviceModel.Sn, MessageTopic.CorrectTimeInfoNtfy, WsHandlerTag);
            }
            _currentDeviceModel = null;
            _isSubscribed = false;
            TimeManagerService amTimeManagerService = new TimeManagerService(amt);
            amTimeManagerService.GetCorrectTimeInfo(OnGetCorrectInfoSuccess, OnGetFailed);
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.TimeSynchronization;
        }

        private void RegisterSubscribes()
        {
            if (_currentDeviceModel != null)
            {
                WebSocketManager.Instance.UnregisterTopicHandler(_currentDeviceModel.Sn, MessageTopic.CorrectTimeInfoNtfy, WsHandlerTag);
            }
            _currentDeviceModel = amt;
            var deviceSn = amt?.Sn;
            // The handler checks the topic string again, decodes the payload as UTF-8 JSON into
            // WSMessage<CorrectTimeConfig>, and passes its data to OnGetCorrectInfoSuccess. Pushed
            // and queried configurations therefore go through the same code.
            WebSocketManager.Instance.RegisterTopicHandler(
                deviceSn,
                MessageTopic.CorrectTimeInfoNtfy,
                true,
                (topic, sn, data) =>
                    {
                        if (topic == MessageTopic.CorrectTimeInfoNtfy.ToString())
                        {
                            WSMessage<CorrectTimeConfig>? config = iJsonConvert.DeserializeObject<WSMessage<CorrectTimeConfig>>(Encoding.UTF8.GetString(data.Span));
                            NLogHelper.LogDebug($"收到消息:{config}");
                            if (config != null)
                            {
                                OnGetCorrectInfoSuccess(config.data);
                            }
                        }
                    },
                WsHandlerTag
            );
        }

        /// <summary>
        /// Only an enabled NTP service changes the tile; a disabled one leaves the image and
        /// tooltip as OnGetCorrectInfoSuccess set them.
        /// </summary>
        private void OnGetNtpServiceInfoSuccess(NTPServiceInfo serviceInfo)
        {
            if (serviceInfo.Enable)
            {
                IsDisplayTimeSynchronizationModeImage = true;
                LeftUpImagePath = ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.SingleImageButtonNTPPDrawingImage");
                TimeSynchronizationModeToolTipText = ResourceDictionaryManager.GetResource("Monitor_NtpM");
                _currentTimeSynchronizationModeToolTipTextKey = "Monitor_NtpM";
            }
        }

        /// <summary>
        /// Picks the status in priority order. Disabled sync gives manual status. Otherwise NTP
        /// comes before LoRa, and a non-empty NtpDeviceSN adds the NTP slave image. LoRa counts
        /// only in SLAVE mode when the device reports IsSupportLoraInfo; every other case falls
        /// back to manual.
        /// </summary>
        private void OnGetCorrectInfoSuccess(CorrectTimeConfig config)
        {
            if (config.Enabled != true)
            {
                _currentStatusDescKey = "Time_Hand";
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                IsError = false;
                LeftUpImagePath = null;
            }
            else if (config.Ntp.Enable)
            {
                // For example, Ntp.Enable true with SyncStatus.Status 0 gives Time_NTPError and
                // IsError true, and with an empty NtpDeviceSN no image is set.
                _currentStatusDescKey = config.Ntp.SyncStatus.Status == 1 ? "Time_NTP" : "Time_NTPError";
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                IsError = config.Ntp.SyncStatus.Status != 1;
                LeftUpImagePath = null;
                if (!string.IsNullOrEmpty(config.Ntp.NtpDeviceSN))
                {
                    IsDisplayTimeSynchronizationModeImage = true;
                    LeftUpImagePath = ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.SingleImageButtonNTPSDrawingImage");
                    TimeSynchronizationModeToolTipText = ResourceDictionaryManager.GetResource("Monitor_NtpS");
                    _currentTimeSynchronizationModeToolTipTextKey = "Monitor_NtpS";
                }
            }
            else if (config.Lora?.Enable is true && config.Lora?.Mode is ModeType.SLAVE)
            {
                if (amt?.SFConfig?.ConfigInfo?.RadioFrequencyManage is { IsSupportLoraInfo: true })
                {
                    _currentStatusDescKey = config.Lora.SyncStatus.Status == 1 ? "Time_Lora" : "Time_LoraError";
                    CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                    IsError = config.Lora.SyncStatus.Status != 1;
                    LeftUpImagePath = ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.SingleImageButtonLoraSDrawingImage");
                    IsDisplayTimeSynchronizationModeImage = true;
                    TimeSynchronizationModeToolTipText = ResourceDictionaryManager.GetResource("Monitor_LoraS");
                    _currentTimeSynchronizationModeToolTipTextKey = "Monitor_LoraS";
                }
                else
                {
                    _currentStatusDescKey = "Time_Hand";
                    CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                    IsError = false;
                    LeftUpImagePath = null;
                }
            }
            else
            {
                _currentStatusDescKey = "Time_Hand";
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                IsError = false;
                LeftUpImagePath = null;
            }

            // Checked after the chain above, so it overrides its status, error flag and image.
            // Status 1 gives Time_GPS; any other value gives Time_GPSError with IsError true, and
            // the mode image is hidden.
            if (config.Gps.Enable)
            {
                _currentStatusDescKey = config.Gps.SyncStatus.Status == 1 ? "Time_GPS" : "Time_GPSError";
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(_currentStatusDescKey);
                IsError = config.Gps.SyncStatus.Status != 1;
                IsDisplayTimeSynchronizationModeImage = false;
                LeftUpImagePath = null;
            }

            // Requested for every configuration, pushed ones included. When the device's NTP
            // service is enabled, its later answer sets the NTP master image and tooltip over what
            // this method chose; a failure only logs.
            TimeManagerService amTimeManagerService1 = new TimeManagerService(amt);
            amTimeManagerService1.GetNTPServiceInfo(OnGetNtpServiceInfoSuccess, OnGetNtpServiceFailed);
            // Runs after the GPS block, so a LoRa MASTER device with IsSupportLoraInfo shows the
            // LoRa master image even when GPS has hidden it.
            if (config.Lora?.Enable is true && config.Lora?.Mode is ModeType.MASTER)
            {
                if (amt?.SFConfig?.ConfigInfo?.RadioFrequencyManage is { IsSupportLoraInfo: true })
                {
                    IsDisplayTimeSynchronizationModeImage = true;
                    LeftUpImagePath = ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.SingleImageButtonLoraPDrawingImage");
                    TimeSynchronizationModeToolTipText = ResourceDictionaryManager.GetResource("Monitor_LoraM");
                    _currentTimeSynchronizationModeToolTipTextKey = "Monitor_LoraM";
                }
            }
            IsLoading = false;

            // Subscribing on the first answer, successful or failed, keeps the tile receiving live
            // updates.
            if (!_isSubscribed)
            {
                _isSubscribed = true;
                RegisterSubscribes();
            }
        }

        /// <summary>
        /// A failed query keeps the previous status and only stops the loading indicator. It still
        /// registers the WebSocket handler so a later push can fill the tile.
        /// </summary>
        private void OnGetFailed(int errorCode)
        {
            NLogHelper.LogDebug(LogModuleType.MonitorControl, $"[{amt?.Sn}] GetCorrectTimeInfo 异步获取终端对时状态");
            IsLoading = false;
            if (!_isSubscribed)
            {
                _isSubscribed = true;
                RegisterSubscribes();
            }
        }

        private void OnGetNtpServiceFailed(int errorCode)
        {
            NLogHelper.LogDebug(LogModuleType.MonitorControl, $"[{amt?.Sn}] OnGetFailed 异步获取对时服务状态");
        }

        /// <summary>
        /// Reacts only when the message data is a non-empty string equal to amt.Sn under ordinal,
        /// case-sensitive comparison, so imports for other devices are ignored. It shows loading
        /// again and re-queries, and the answer is handled like any other.
        /// </summary>
        private void OnQuickConfigImportResultChanged(object? sender, MessageEventArgs e)
        {
            if (e.Data is not string importedSn || string.IsNullOrEmpty(importedSn))
            {
                return;
            }

            if (amt == null || !string.Equals(importedSn, amt.Sn, StringComparison.Ordinal))
            {
                return;
            }

            IsLoading = true;
            TimeManagerService amTimeManagerService = new TimeManagerService(amt);
            amTimeManagerService.GetCorrectTimeInfo(OnGetCorrectInfoSuccess, OnGetFailed);
        }

        /// <summary>
        /// Unregisters with the serial the handler was registered under. Clearing
        /// _currentDeviceModel afterwards keeps the unregister from being repeated.
        /// </summary>
        public override void OnUnLoad()
        {
            if (_currentDeviceModel != null)
            {
                WebSocketManager.Instance.UnregisterTopicHandler(_currentDeviceModel.Sn, MessageTopic.CorrectTimeInfoNtfy, WsHandlerTag);
                _currentDeviceModel = null;
            }
            MessageCenter.Instance.Unsubscribe("QuickConfigImportResultChanged", OnQuickConfigImportResultChanged);
            base.OnUnLoad();
        }
    }
}
