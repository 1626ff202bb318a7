/*
 * Drives a monitoring card for one device, where device-health alarms and program media errors
 * both arrive as websocket topic messages and are folded into the shared BaseViewModel for
 * display. A device change or a language change first resets the card and unregisters handlers. It
 * then awaits InitProgram to load the program list before registering the media, device-health and
 * play_event handlers, so media_error can match a selected program. Telemetry handlers build
 * MonitorInfo entries that AddOrUpdate keeps only while they are abnormal; media handlers rebuild
 * or prune ProgramAbnormals, and SetIconInfo picks the preview entries. Any handler that decodes
 * data marks websocket support, which switches the empty-state text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using brireria.Core.Device.Model.Device;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Device;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.WebSocketChannel.Model.Program;
using Brireria.Core.Device.WebSocketChannel.Model.Sending;
using BLL.Program;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Models;
using Config;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// Clicking the card opens the program alarm log and the "more" action opens the device alarm log.
/// Both routes land on the same MonitorControl page with index 0 and differ only in the tracking
/// event they send.
/// </summary>
public class ErrorInfoSettingItemViewModel : AbsSettingItemViewModel
{
    /// <summary>
    /// Every RegisterTopicHandler call and every UnregisterSingleDeviceCard call in this class pass
    /// this tag together with the device Sn, so registrations and unregistration refer to the same
    /// key. Keep both uses in step if the tag changes.
    /// </summary>
    private const string WsHandlerTag = "ErrorInfoSettingItemViewModel";
    /// <summary>
    /// Set from two sources. RefreshWebSocketSupportByPrecheck reads the device config and can set
    /// it back to false. MarkWebSocketSupportedByEvidence only ever sets it to true, once a handler
    /// decodes non-null data.
    /// </summary>
    private bool _isSupportWebsocket;

    /// <summary>
    /// The initial resource text is overwritten right away by the constructor:
    /// UpdateNoRecordDisplayText sees IsSupportWebsocket still false and yields "--".
    /// </summary>
    private string _noRecordDisplayText = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("MonitoringErrorTip");

    /// <summary>
    /// The device whose Sn keys all websocket registrations. OnUpdateDeviceModel replaces it only
    /// after unregistering the previous Sn. Assigning it directly skips that unregistration, and
    /// later subscribe calls pick up the new Sn.
    /// </summary>
    public DeviceModel DeviceMode { get; set; }

    /// <summary>
    /// The device selected in the tree (the one OnTreeItemModelChanged last handed in).
    /// </summary>
    private DeviceModel? SelectDevice => amt;

    /// <summary>
    /// The empty-state text is recomputed only when the value really changes, because SetProperty
    /// returns false for an equal value. A caller that needs a refresh without a change calls
    /// UpdateNoRecordDisplayText itself, as LanguageChanged does.
    /// </summary>
    public bool IsSupportWebsocket
    {
        get => _isSupportWebsocket;
        set
        {
            if (SetProperty(ref _isSupportWebsocket, value))
            {
                UpdateNoRecordDisplayText();
            }
        }
    }

    /// <summary>
    /// Bound text shown when the card has no records; it is written only through
    /// UpdateNoRecordDisplayText.
    /// </summary>
    public string NoRecordDisplayText
    {
        get => _noRecordDisplayText;
        set => SetProperty(ref _noRecordDisplayText, value);
    }

    /// <summary>
    /// Held while the InitProgram callback clears and refills Programs and sets the selected
    /// program, so two program-list responses handled at once do not interleave their Add calls.
    /// </summary>
    private readonly object _initProgramLockObj = new object();
    /// <summary>
    /// Shared by the media_error and media_success handlers. Both edit ProgramAbnormals and
    /// ProgramAbnormalInfos and then call SetIconInfo, so holding this lock keeps a full rebuild
    /// and a prune from running at the same time.
    /// </summary>
    private readonly object _errorLockObj = new object();


#region 绑定

    /// <summary>
    /// View-bound display state: the two preview abnormals, the third-item flag, the first monitor
    /// entry, and the three collections that the reset paths and the handlers clear and fill.
    /// </summary>
    private ErrorInfoViewModelBase _baseViewModel = new ErrorInfoViewModelBase();

    /// <summary>
    /// The setter raises PropertyChanged on every assignment, with no equality check.
    /// </summary>
    public ErrorInfoViewModelBase BaseViewModel
    {
        get => _baseViewModel;
        set
        {
            _baseViewModel = value;
            RaisePropertyChanged(nameof(BaseViewModel));
        }
    }

    /// <summary>
    /// The single MonitorDeviceInfo that AddOrUpdate edits and places into
    /// BaseViewModel.MonitorDeviceInfos. The reset paths replace it with a new object, so
    /// AddOrUpdate's Contains check later adds the fresh instance.
    /// </summary>
    private MonitorDeviceInfo _currentMonitorDeviceInfo = new();

    public MonitorDeviceInfo CurrentMonitorDeviceInfo
    {
        get => _currentMonitorDeviceInfo;
        set => SetProperty(ref _currentMonitorDeviceInfo, value);
    }

    /// <summary>
    /// Programs reported by the selected device. InitProgram assigns a new collection on every run,
    /// which raises PropertyChanged before the callback fills it.
    /// </summary>
    private ObservableCollection<ProgramMode> _programs = new();

    public ObservableCollection<ProgramMode> Programs
    {
        get => _programs;
        set
        {
            _programs = value;
            RaisePropertyChanged(nameof(Programs));
        }
    }

#endregion


#region 事件

    public Action VideoSourceChanged { get; set; }

#endregion

    /// <summary>
    /// Removing the handler before adding it keeps this instance subscribed to the static
    /// AppLanguageChanged event at most once. The final call sets the text to "--" because
    /// IsSupportWebsocket is still false.
    /// </summary>
    public ErrorInfoSettingItemViewModel()
    {
        Config.CommonAppConfig.AppLanguageChanged -= LanguageChanged;
        Config.CommonAppConfig.AppLanguageChanged += LanguageChanged;
        UpdateNoRecordDisplayText();
    }

    /// <summary>
    /// Runs the same reset and resubscribe sequence as OnUpdateDeviceModel, with two differences:
    /// it keeps the current DeviceMode, and it does not check the device status before reloading
    /// programs and registering handlers.
    /// </summary>
    private async void LanguageChanged(object sender, LanguageType e)
    {
        // 语言切换会清空弹窗数据后重新订阅，先复位支持标记，避免沿用旧设备状态。
        RefreshWebSocketSupportByPrecheck();
        // Called even when the support flag did not change, because the IsSupportWebsocket setter
        // then skips the refresh and the tip text must be fetched again after the language switch.
        UpdateNoRecordDisplayText();
        BaseViewModel.FirstAbnormal = null;
        BaseViewModel.SecondAbnormal = null;
        BaseViewModel.FirstMonitorInfo = null;
        BaseViewModel.IsShowThirdAbnormal = false;
        CurrentMonitorDeviceInfo = new MonitorDeviceInfo();
        // The three view-bound collections are cleared through ToUiDispatcher, while the preview
        // properties above are reset directly on the calling thread.
        Brireria.Base.Utils.Helper.TaskAsyncHelper.ToUiDispatcher(() =>
        {
            BaseViewModel.MonitorDeviceInfos.Clear();
            BaseViewModel.ProgramAbnormalInfos.Clear();
            BaseViewModel.ProgramAbnormals.Clear();
        });
        // This unregistration for the Sn and tag comes before the four registration calls below,
        // which use the same Sn and tag.
        ErrorInfoWebSocketRegistration.UnregisterSingleDeviceCard(DeviceMode?.Sn, WsHandlerTag);
        // Awaited before subscribing so that Programs and BaseViewModel.SelectProgrom are filled
        // first; the media_error handler returns early while SelectProgrom is null. The
        // subscriptions below are still made when InitProgram returns false, whether from no
        // selected device, another device's response, a null list or an error code.
        await InitProgram();
        SupscribeMediaError();
        SupscribeMediaSuccess();
        InitDeviceSubscribes();
        InitProgramSubscribes();
    }

    /// <summary>
    /// The order is fixed. First the support flag is prechecked from the incoming device. Then the
    /// old registrations are dropped while DeviceMode still holds the previous device, so its Sn is
    /// the one passed. Finally the display state is reset and DeviceMode takes the new device.
    /// </summary>
    protected override async void OnUpdateDeviceModel(DeviceModel deviceModel)
    {
        RefreshWebSocketSupportByPrecheck(deviceModel);
        ErrorInfoWebSocketRegistration.UnregisterSingleDeviceCard(DeviceMode?.Sn, WsHandlerTag);
        BaseViewModel.FirstAbnormal = null;
        BaseViewModel.SecondAbnormal = null;
        BaseViewModel.FirstMonitorInfo = null;
        BaseViewModel.IsShowThirdAbnormal = false;
        CurrentMonitorDeviceInfo = new MonitorDeviceInfo();
        // Assigned only after the unregistration above, which needs the previous Sn; the subscribe
        // methods below read the Sn from here.
        DeviceMode = deviceModel;
        Brireria.Base.Utils.Helper.TaskAsyncHelper.ToUiDispatcher(() =>
        {
            BaseViewModel.MonitorDeviceInfos.Clear();
            BaseViewModel.ProgramAbnormalInfos.Clear();
            BaseViewModel.ProgramAbnormals.Clear();
        });

        // Only a device in OnlineLogged status gets its programs loaded and handlers registered.
        // Any other status leaves the card cleared, with nothing subscribed for the new Sn.
        if (deviceModel.Status == DeviceStatus.OnlineLogged)
        {
            // 异步初始化节目列表
            await InitProgram();

            SupscribeMediaError();
            SupscribeMediaSuccess();

            InitDeviceSubscribes();

            InitProgramSubscribes();
        }
    }

    /// <summary>
    /// Picks the device by precedence: the argument, then DeviceMode, then SelectDevice. A null
    /// anywhere along SFConfig.ConfigInfo yields false; for example, a device with a null SFConfig
    /// sets the flag to false and the text to "--" until a websocket message arrives with data.
    /// </summary>
    private void RefreshWebSocketSupportByPrecheck(DeviceModel deviceModel = null)
    {
        var targetDevice = deviceModel ?? DeviceMode ?? SelectDevice;
        IsSupportWebsocket = targetDevice?.SFConfig?.ConfigInfo?.IsSupportWebsocket ?? false;
    }

    /// <summary>
    /// Only ever raises the flag; it goes back to false solely through
    /// RefreshWebSocketSupportByPrecheck on a device or language change. Every handler calls this
    /// right after its payload decodes with non-null data.
    /// </summary>
    private void MarkWebSocketSupportedByEvidence()
    {
        if (!IsSupportWebsocket)
        {
            IsSupportWebsocket = true;
        }
    }

    private void UpdateNoRecordDisplayText()
    {
        // True gives the localized MonitoringErrorTip and false gives the literal "--".
        NoRecordDisplayText = IsSupportWebsocket
            ? Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("MonitoringErrorTip")
            : "--";
    }

    // 节目状态变化
    public void InitProgramSubscribes()
    {
        // Without an Sn nothing is registered, so a device with an empty Sn never receives
        // play_event updates.
        var sn = DeviceMode?.Sn;
        if (string.IsNullOrEmpty(sn))
            return;
        // The handler is async. When the device reports a program that is not in Programs, it
        // awaits a program-list refresh and then InitProgram.
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.play_event, false, async (topic, sn, data) =>
        {
            // The topic string is checked again inside the handler, and a message for any other
            // topic is ignored; every handler below does the same.
            if (topic == MessageTopic.play_event.ToString())
            {
                // The payload bytes are decoded as UTF-8 JSON into a WSMessage wrapper. A null
                // message or null data skips all handling, including marking websocket support.
                var wsMessage =
                    Brireria.Base.Utils.Helper.iJsonConvert
                        .DeserializeObject<WSMessage<WSPlayEvent>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{wsMessage}");
                var tData = wsMessage?.data;
                if (tData != null)
                {
                    MarkWebSocketSupportedByEvidence();
                    NLogHelper.LogDebug("收到消息play_event:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));

                    // 关机
                    if (tData.PlayType == 2)
                    {
                        // PlayType 2 drops the selected program and the program error list; device
                        // telemetry in CurrentMonitorDeviceInfo is left untouched.
                        BaseViewModel.SelectProgrom = null;
                        ClearErrorInfo();
                    }

                    // 切换节目
                    else if (tData.PlayType == 0 || tData.PlayType == 1)
                    {
                        // For PlayType 0 or 1, every program's IsSelected is cleared first, and
                        // then the reported Id is matched against Programs.
                        foreach (var item in Programs)
                        {
                            item.IsSelected = false;
                        }

                        var firstOrDefault = Programs.FirstOrDefault(r => r.Id == tData.Id);
                        // An Id missing from Programs means the local list is out of date. The
                        // device's program list is refreshed, but only when the selected device is
                        // OnlineLogged; then errors are cleared and InitProgram reloads Programs
                        // and selects the playing program or the first one.
                        if (firstOrDefault == null)
                        {
                            if (SelectDevice != null && SelectDevice.Status == DeviceStatus.OnlineLogged)
                            {
                                await DeviceProgramManager.Instance.UpdateDeviceProgramList(SelectDevice);
                            }

                            ClearErrorInfo();
                            await InitProgram();
                        }
                        else
                        {
                            // Errors are cleared only when the selection really changes, so a
                            // repeated play_event for the program already selected keeps its
                            // errors on screen.
                            if (BaseViewModel.SelectProgrom?.Id != firstOrDefault.Id)
                            {
                                BaseViewModel.SelectProgrom = firstOrDefault;

                                ClearErrorInfo();
                            }
                        }
                    }
                }
            }
        }, WsHandlerTag);
    }

    /// <summary>
    /// Resets only the program-error state and its previews; FirstMonitorInfo, MonitorDeviceInfos
    /// and device telemetry stay as they are. It runs without taking _errorLockObj.
    /// </summary>
    public void ClearErrorInfo()
    {
        BaseViewModel.ProgramAbnormals.Clear();
        BaseViewModel.ProgramAbnormalInfos.Clear();
        BaseViewModel.FirstAbnormal = null;
        BaseViewModel.SecondAbnormal = null;
        BaseViewModel.IsShowThirdAbnormal = false;
    }

    // 设备环境监控订阅
    public void InitDeviceSubscribes()
    {
        // Each of the six topic handlers below turns one device-health payload into a MonitorInfo
        // keyed by its WarnInfoType and hands it to AddOrUpdate, which keeps the entry only while
        // its State is not Normal.
        var sn = DeviceMode?.Sn;
        if (string.IsNullOrEmpty(sn))
            return;

        //订阅主题FPGA加载状态
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.monitor_fpga_status, true, (topic, sn, data) =>
        {
            if (topic == MessageTopic.monitor_fpga_status.ToString())
            {
                var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                    .DeserializeObject<WSMessage<WSFpgaState>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug("收到消息:" + wsMessage);
                var tData = wsMessage.data;
                if (tData != null)
                {
                    MarkWebSocketSupportedByEvidence();
                    NLogHelper.LogDebug("收到消息:" + tData);
                    var telemetry = new MonitorInfo();
                    telemetry.WarnInfoType = WarnInfoEnum.FPGA_Load_Status_On_SendingCard;
                    // A loaded FPGA (State true) counts as Normal, which removes any existing FPGA
                    // entry; false gives HightError with an empty Value.
                    telemetry.State = tData.State ? StateEnum.Normal : StateEnum.HightError;
                    telemetry.Value = string.Empty;
                    AddOrUpdate(telemetry);
                }
            }
        }, WsHandlerTag);

        //订阅主题监控内存信息
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.monitor_memory_info, true, (topic, sn, data) =>
        {
            if (topic == MessageTopic.monitor_memory_info.ToString())
            {
                // Among the device-health handlers, only this one wraps its work in try/catch; a
                // failure while decoding or computing is logged and the message is dropped.
                try
                {
                    // The raw payload text is logged before it is decoded.
                    var cd = Encoding.UTF8.GetString(data.ToArray());
                    NLogHelper.LogDebug("收到消息:" + cd);
                    var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                        .DeserializeObject<WSMessage<WSMemoryInfo>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug("收到消息:" + wsMessage);
                    var tData = wsMessage?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence();
                        NLogHelper.LogDebug("收到消息:" + tData);
                        // Integer arithmetic gives the used percentage. For example, available 300
                        // of total 1000 gives 300*100/1000 = 30, so used is 70. Because the
                        // division truncates the available share downward, the used value rounds
                        // upward.
                        long used = 100 - tData.MemoryUsage.AvailableMemory * 100 / tData.MemoryUsage.TotalMemory;
                        var telemetry = new MonitorInfo();
                        telemetry.Value = $"{used}";
                        telemetry.WarnInfoType = WarnInfoEnum.Memory;
                        telemetry.Unit = "%";
                        // Only a value above 95 is an error. Available 40 of 1000 gives 4, so used
                        // is 96 and the state is HightError; available 50 of 1000 gives 5, so used
                        // is 95 and the state is Normal.
                        telemetry.State = used > 95 ? StateEnum.HightError : StateEnum.Normal;
                        AddOrUpdate(telemetry);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("订阅主题monitor_memory_info异常", ex);
                }
            }
        }, WsHandlerTag);

        //订阅CPU芯片温度
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.monitor_cpu_temperature, true,
            (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_cpu_temperature.ToString())
                {
                    var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                        .DeserializeObject<WSMessage<WsCpuTemperature>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{wsMessage}");
                    var tData = wsMessage?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence();
                        NLogHelper.LogDebug("收到消息:monitor_cpu_temperature" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));
                        var telemetry = new MonitorInfo();
                        telemetry.Value = $"{tData.Value}";
                        telemetry.WarnInfoType = WarnInfoEnum.CPUChipTemp;
                        telemetry.Unit = "℃";
                        telemetry.State = StateEnum.Normal;
                        // Range.First and Range.Last are the bounds, and both are inclusive. With
                        // a range of 0 to 85, a value of 90 is HightError, 85 is Normal, and -1 is
                        // LowerError.
                        if (tData.Value > tData.Range.Last)
                        {
                            telemetry.State = StateEnum.HightError;
                        }
                        else if (tData.Value < tData.Range.First)
                        {
                            telemetry.State = StateEnum.LowerError;
                        }

                        AddOrUpdate(telemetry);
                    }
                }
            }, WsHandlerTag);

        //订阅主板温度monitor_board_temperature
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.monitor_board_temperature, true,
            (topic, sn, data) =>
            {
                if (topic == MessageTopic.monitor_board_temperature.ToString())
                {
                    // Board temperature reuses the WsCpuTemperature payload and the same range
                    // rule as the CPU handler, with WarnInfoType MainboardTemp; decoding from
                    // ToArray gives the same text as decoding from the span.
                    var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                        .DeserializeObject<WSMessage<WsCpuTemperature>>(Encoding.UTF8.GetString(data.ToArray()));
                    NLogHelper.LogDebug($"收到消息:{wsMessage}");
                    var tData = wsMessage?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence();
                        NLogHelper.LogDebug("收到消息monitor_board_temperature:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));
                        var telemetry = new MonitorInfo();
                        telemetry.Value = $"{tData.Value}";
                        telemetry.WarnInfoType = WarnInfoEnum.MainboardTemp;
                        telemetry.Unit = "℃";
                        telemetry.State = StateEnum.Normal;
                        if (tData.Value > tData.Range.Last)
                        {
                            telemetry.State = StateEnum.HightError;
                        }
                        else if (tData.Value < tData.Range.First)
                        {
                            telemetry.State = StateEnum.LowerError;
                        }

                        AddOrUpdate(telemetry);
                    }
                }
            }, WsHandlerTag);


        //订阅网口异常device_out_port_net
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.devive_out_port_net, true,
            (topic, sn, data) =>
            {
                // Collects abnormal ports as 1-based labels joined by 、. For example, abnormal
                // Index 0 and 2 build "P1、P3、", and the trailing separator is then trimmed.
                string result = null;
                if (topic == MessageTopic.devive_out_port_net.ToString())
                {
                    var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                        .DeserializeObject<WSMessage<List<PortInfo>>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug($"收到消息:{wsMessage}");
                    var tData = wsMessage?.data;
                    if (tData != null)
                    {
                        MarkWebSocketSupportedByEvidence();
                        NLogHelper.LogDebug("收到消息devive_out_port_net:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));

                        // An empty port list changes nothing, so an existing
                        // NetworkCableDisconnect entry stays as it was.
                        if (tData.Count > 0)
                        {
                            foreach (var item in tData)
                            {
                                if (item.IsAbnormality)
                                {
                                    // Index is zero-based, so it is shifted by one for display.
                                    result += $"P{item.Index + 1}";
                                    result += "、";
                                }
                            }

                            // result stays null when no port is abnormal, which leads to the else
                            // branch below: a Normal entry that makes AddOrUpdate remove any
                            // existing cable entry.
                            if (result != null && !string.IsNullOrWhiteSpace(result))
                            {
                                // Drops the final character, which is the single 、 appended after
                                // the last port, turning "P1、P3、" into "P1、P3".
                                result = result.Substring(0, result.Length - 1);
                                var telemetry = new MonitorInfo();
                                telemetry.Value = result;
                                telemetry.WarnInfoType = WarnInfoEnum.NetworkCableDisconnect;
                                telemetry.Unit = "";
                                telemetry.State = StateEnum.Warn;
                                AddOrUpdate(telemetry);
                            }
                            else
                            {
                                var telemetry = new MonitorInfo
                                {
                                    WarnInfoType = WarnInfoEnum.NetworkCableDisconnect,
                                    Unit = "",
                                    State = StateEnum.Normal
                                };
                                AddOrUpdate(telemetry);
                            }
                        }
                    }
                }
            }, WsHandlerTag);

        //机箱风扇monitor_fan_speed
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.monitor_fan_speed, true, (topic, sn, data) =>
        {
            if (topic == MessageTopic.monitor_fan_speed.ToString())
            {
                var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                    .DeserializeObject<WSMessage<WSFanSpeed>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{wsMessage}");
                var tData = wsMessage?.data;
                if (tData != null)
                {
                    MarkWebSocketSupportedByEvidence();
                    NLogHelper.LogDebug("收到消息monitor_fan_speed:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));

                    var telemetry = new MonitorInfo();
                    telemetry.Value = $"{tData.Value}";
                    telemetry.WarnInfoType = WarnInfoEnum.ChassisFan;
                    telemetry.Unit = "r/m";
                    // The fan state comes only from the payload's IsAbnormality flag; the speed
                    // Value is shown in r/m whatever the state.
                    telemetry.State = tData.IsAbnormality ? StateEnum.HightError : StateEnum.Normal;
                    AddOrUpdate(telemetry);
                }
            }
        }, WsHandlerTag);
    }

    /// <summary>
    /// Renumbers the remaining monitor entries 1, 2, 3 in list order after a removal; for example,
    /// indices 1, 2, 3 with entry 2 removed become 1, 2. ToList takes a snapshot, so ForEach runs
    /// over a copy of the list.
    /// </summary>
    private void SetMonitorIndex()
    {
        var first = 1;
        CurrentMonitorDeviceInfo?.MonitorInfos.ToList().ForEach(r => r.Index = first++);
    }

    /// <summary>
    /// 初始化节目列表
    /// </summary>
    public async Task<bool> InitProgram()
    {
        // Without a selected device nothing is requested and Programs keeps its previous contents.
        if (SelectDevice == null)
        {
            return false;
        }

        Programs = new();

        // Bridges the callback-based GetDeviceProgramList to an awaitable result; the returned
        // task completes only when the callback sets a result.
        var tcs = new TaskCompletionSource<bool>();
        DeviceProgramManager.Instance.GetDeviceProgramList(result =>
            {
                // A response whose Sn differs from the currently selected device, for example
                // after a device switch, is discarded with false and leaves Programs as it is.
                if (SelectDevice != null && result.Sn != SelectDevice.Sn)
                {
                    tcs.TrySetResult(false);
                    return;
                }

                if (result.Code == 0)
                {
                    lock (_initProgramLockObj)
                    {
                        // Programs may already hold items from another response handled after the
                        // new collection was assigned, so it is cleared under the lock before
                        // refilling.
                        if (Programs.Count > 0)
                        {
                            Programs.Clear();
                        }

                        // A null program list ends with false after Programs has already been
                        // cleared.
                        var programInfos = result?.Data?.programInfos;
                        if (programInfos == null)
                        {
                            tcs.TrySetResult(false);
                            return;
                        }

                        foreach (ProgramInfo programInfo in programInfos)
                        {
                            var programMode = new ProgramMode();
                            if (programInfo.programBaseInfo != null)
                            {
                                programMode.Duration = programInfo.programBaseInfo.duration;
                                programMode.IsSchedule = programInfo.programBaseInfo.isSchedule;
                            }

                            programMode.ProgramName = programInfo.name;
                            // statusCode 1 marks a program as both playing and selected; any other
                            // code leaves both false.
                            programMode.IsSelected = programInfo.statusCode == 1;
                            programMode.IsPlaying = programInfo.statusCode == 1;
                            programMode.StatusCode = programInfo.statusCode;
                            programMode.identifier = programInfo.identifier;
                            programMode.Id = programInfo.id;
                            Programs.Add(programMode);
                        }

                        if (Programs.Count > 0)
                        {
                            // The selection prefers the playing program and otherwise takes the
                            // first one. With status codes 0, 1, 0, the second program is
                            // selected; with 0, 0, 0, the first is. An empty list leaves
                            // SelectProgrom unchanged and still returns true.
                            var playProgram = Programs.FirstOrDefault(r => r.IsPlaying);
                            if (playProgram == null)
                            {
                                BaseViewModel.SelectProgrom = Programs[0];
                            }
                            else
                            {
                                BaseViewModel.SelectProgrom = playProgram;
                            }
                        }

                        tcs.TrySetResult(true);
                    }
                }
                else
                {
                    // Any non-zero Code completes the task with false.
                    tcs.SetResult(false);
                }
            }, SelectDevice, DeviceProgramManager.Instance.GetCompleteParamInfoReq
        );

        return await tcs.Task;
    }

    // 输出媒体文件
    private void SupscribeMediaSuccess()
    {
        var sn = DeviceMode?.Sn;
        if (string.IsNullOrEmpty(sn))
            return;

        // media_success reports media that recovered. Each reported item removes its matching
        // error from the flat list and from the grouped details.
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.media_success, true, (topic, sn, data) =>
        {
            if (topic == MessageTopic.media_success.ToString())
            {
                var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                    .DeserializeObject<WSMessage<List<WSWidgetErrInfo>>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{wsMessage}");
                var tData = wsMessage?.data;
                if (tData != null)
                {
                    MarkWebSocketSupportedByEvidence();
                    NLogHelper.LogDebug("收到消息media_success:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));
                    // An empty report is logged and ignored, and the previews are not recomputed.
                    if (tData.Count == 0)
                    {
                        NLogHelper.LogInfo("websocket 节目异常上报数据长度为0");
                        return;
                    }

                    lock (_errorLockObj)
                    {
                        try
                        {
                            foreach (var item in tData)
                            {
                                //查找当前的错误信息
                                var programAbnormal = BaseViewModel.ProgramAbnormals.FirstOrDefault(x =>
                                    x.MediaId == item.MediaId && x.MediaType.ToString() == item.ErrType);
                                // A match requires the same MediaId and a MediaType whose enum
                                // name equals ErrType. For example, an entry that media_error
                                // tagged HTML is removed only by ErrType "HTML". Only the first
                                // match is removed from ProgramAbnormals.
                                if (programAbnormal != null)
                                {
                                    BaseViewModel.ProgramAbnormals.Remove(programAbnormal);
                                }

                                // 查找当前报错详情是否存在当前页
                                var programAbnormalInfo = BaseViewModel.ProgramAbnormalInfos.FirstOrDefault();
                                // Only the first details group is examined, because media_error
                                // adds at most one group per message.
                                if (programAbnormalInfo != null)
                                {
                                    // Unlike the flat list above, every matching row is removed
                                    // from the group.
                                    programAbnormalInfo.ProgramAbnormalModes.RemoveAll(x =>
                                        x.MediaId == item.MediaId && x.MediaType.ToString() == item.ErrType);
                                    if (programAbnormalInfo.ProgramAbnormalModes.Count == 0)
                                    {
                                        // Once the group has no rows left, the details collection
                                        // is emptied.
                                        BaseViewModel.ProgramAbnormalInfos.Clear();
                                    }
                                }
                            }

                            // Re-picks the two preview errors and the third-item flag from what
                            // remains.
                            SetIconInfo();
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogError("SupscribeMediaSuccess处理错误", ex);
                        }
                    }
                }
            }
        }, WsHandlerTag);
    }

    // 输出媒体文件错误
    private void SupscribeMediaError()
    {
        var sn = DeviceMode?.Sn;
        if (string.IsNullOrEmpty(sn))
            return;

        // Each accepted media_error message replaces the whole program error list and the single
        // details group for the selected program.
        WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.media_error, true, (topic, sn, data) =>
        {
            if (topic == MessageTopic.media_error.ToString())
            {
                var wsMessage = Brireria.Base.Utils.Helper.iJsonConvert
                    .DeserializeObject<WSMessage<List<WSWidgetErrInfo>>>(Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{wsMessage}");
                var tData = wsMessage?.data;
                if (tData != null)
                {
                    MarkWebSocketSupportedByEvidence();
                    NLogHelper.LogDebug("收到消息media_error:" + Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(tData));
                    if (tData.Count == 0)
                    {
                        NLogHelper.LogInfo("websocket 节目异常上报数据长度为0");
                        return;
                    }

                    // 默认选中节目
                    if (BaseViewModel.SelectProgrom == null)
                    {
                        return;
                    }

                    // Only the first item's ProgramId is compared, so a report for any program
                    // other than the selected one is ignored.
                    if (BaseViewModel.SelectProgrom.Id != tData[0].ProgramId)
                    {
                        return;
                    }

                    // Rows are numbered 1, 2, 3 in payload order.
                    var number = 0;
                    lock (_errorLockObj)
                    {
                        try
                        {
                            // 重置状态
                            BaseViewModel.ProgramAbnormals.Clear();
                            // The previous errors are discarded rather than merged with the new
                            // ones.
                            BaseViewModel.ProgramAbnormalInfos.Clear();
                            // 默认选中节目
                            var programMode = Programs.FirstOrDefault(x => x.Id == tData.FirstOrDefault()?.ProgramId);
                            // A single group collects every row of this message under the program
                            // name and the selected device's alias.
                            var programAbnormalInfo = new ProgramAbnormalInfo();
                            programAbnormalInfo.ProgramName = programMode?.ProgramName;
                            if (SelectDevice != null)
                            {
                                programAbnormalInfo.DeviceName = SelectDevice.AliasName;
                            }

                            foreach (var item in tData)
                            {
                                number++;
                                var programAbnormal = new ProgramAbnormalMode();
                                programAbnormal.Number = number;
                                programAbnormal.PageName = item.PageName;
                                //为了下次切换直接使用该编码
                                programAbnormal.State = item.ErrorCode;
                                // ErrorCode is copied both here and into State; the switch below
                                // derives the texts and the media type from it.
                                programAbnormal.ErrorCode = item.ErrorCode;
                                programAbnormal.PageId = item.PageId;
                                programAbnormal.MediaId = item.MediaId;
                                // The Sn is empty when no device is selected.
                                programAbnormal.Sn = SelectDevice?.Sn ?? string.Empty;
                                BaseViewModel.ProgramAbnormals.Add(programAbnormal);
                                programAbnormalInfo.ProgramAbnormalModes.Add(programAbnormal);
                                // Maps each ErrorCode to the detail text Monitor_Widget_ErrorInfo
                                // with that code appended, a MediaType and a type label. The row
                                // is already in both collections before this runs.
                                switch (item.ErrorCode)
                                {
                                    // Code 0 is the only code mapped to HDMI.
                                    case 0:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo0");
                                        programAbnormal.MediaType = MediaTypeEnum.HDMI;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_HDMIIN");

                                        break;
                                    // Codes 1, 2, 12 and 13 map to DATABASE with the
                                    // PlayList_DataBase label.
                                    case 1:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo1");
                                        programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_DataBase");

                                        break;
                                    case 2:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo2");
                                        programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_DataBase");
                                        break;
                                    // Codes 3, 4, 5 and 14 map to STREAM_VIDEO.
                                    case 3:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo3");
                                        programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_STREAM_VIDEO");
                                        break;
                                    case 4:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo4");
                                        programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_STREAM_VIDEO");

                                        break;
                                    case 5:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo5");
                                        programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_STREAM_VIDEO");
                                        break;
                                    // Codes 6, 7, 8 and 15 map to HTML.
                                    case 6:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo6");
                                        programAbnormal.MediaType = MediaTypeEnum.HTML;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_Html");
                                        break;
                                    case 7:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo7");
                                        programAbnormal.MediaType = MediaTypeEnum.HTML;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_Html");
                                        break;
                                    case 8:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo8");
                                        programAbnormal.MediaType = MediaTypeEnum.HTML;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_Html");
                                        break;
                                    // Codes 9 and 10 map to SIMPLE_WEATHER.
                                    case 9:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo9");
                                        programAbnormal.MediaType = MediaTypeEnum.SIMPLE_WEATHER;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_weather");
                                        break;
                                    case 10:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo10");
                                        programAbnormal.MediaType = MediaTypeEnum.SIMPLE_WEATHER;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_weather");
                                        break;
                                    // Code 11 is the only code mapped to RT_MEDIA.
                                    case 11:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo11");
                                        programAbnormal.MediaType = MediaTypeEnum.RT_MEDIA;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_RT_MEDIA");
                                        break;
                                    case 12:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo12");
                                        programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_DataBase");
                                        break;
                                    case 13:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo13");
                                        programAbnormal.MediaType = MediaTypeEnum.DATABASE;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_DataBase");
                                        break;
                                    case 14:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo14");
                                        programAbnormal.MediaType = MediaTypeEnum.STREAM_VIDEO;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_STREAM_VIDEO");
                                        break;
                                    case 15:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo15");
                                        programAbnormal.MediaType = MediaTypeEnum.HTML;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_Html");
                                        break;
                                    // Codes 16 and 17 map to SIMPLE_RSS.
                                    case 16:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo16");
                                        programAbnormal.MediaType = MediaTypeEnum.SIMPLE_RSS;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_RSS");
                                        break;
                                    case 17:
                                        programAbnormal.AbnormalDetailStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "Monitor_Widget_ErrorInfo17");
                                        programAbnormal.MediaType = MediaTypeEnum.SIMPLE_RSS;
                                        programAbnormal.AbnormalTypeStr =
                                            Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource(
                                                "PlayList_Edit_RSS");
                                        break;
                                    // Any other code keeps the row in both lists with no texts set
                                    // and the MediaType it was created with, which media_success
                                    // can only match if ErrType equals that enum name.
                                    default:
                                        break;
                                }
                            }

                            // Always true here, since the empty-report check above returned
                            // earlier and every item adds a row.
                            if (programAbnormalInfo.ProgramAbnormalModes.Count > 0)
                            {
                                BaseViewModel.ProgramAbnormalInfos.Add(programAbnormalInfo);
                            }

                            SetIconInfo();
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogError("SupscribeMediaError处理错误", ex);
                        }
                    }
                }
            }
        }, WsHandlerTag);
    }

    /// <summary>
    /// Maps the error count to the previews. One error fills only the first preview; two fill both;
    /// three or more fill both and raise IsShowThirdAbnormal; zero clears everything.
    /// </summary>
    private void SetIconInfo()
    {
        if (BaseViewModel.ProgramAbnormals.Count == 1)
        {
            BaseViewModel.FirstAbnormal = BaseViewModel.ProgramAbnormals[0];
            BaseViewModel.SecondAbnormal = null;
            BaseViewModel.IsShowThirdAbnormal = false;
        }
        else if (BaseViewModel.ProgramAbnormals.Count == 2)
        {
            BaseViewModel.FirstAbnormal = BaseViewModel.ProgramAbnormals[0];
            BaseViewModel.SecondAbnormal = BaseViewModel.ProgramAbnormals[1];
            BaseViewModel.IsShowThirdAbnormal = false;
        }
        else if (BaseViewModel.ProgramAbnormals.Count >= 3)
        {
            BaseViewModel.FirstAbnormal = BaseViewModel.ProgramAbnormals[0];
            BaseViewModel.SecondAbnormal = BaseViewModel.ProgramAbnormals[1];
            BaseViewModel.IsShowThirdAbnormal = true;
        }
        else
        {
            BaseViewModel.FirstAbnormal = null;
            BaseViewModel.SecondAbnormal = null;
            BaseViewModel.IsShowThirdAbnormal = false;
        }
    }

    private void AddOrUpdate(MonitorInfo info)
    {
        // Does nothing without a current device info or a selected device. Otherwise the timestamp
        // and device name are refreshed on every call, even for a Normal reading.
        if (CurrentMonitorDeviceInfo != null && SelectDevice != null)
        {
            CurrentMonitorDeviceInfo.CurrentDateTime = DateTime.Now;
            CurrentMonitorDeviceInfo.DeviceName = SelectDevice.AliasName;
            var index = 1;
            if (CurrentMonitorDeviceInfo.MonitorInfos.Count > 0)
            {
                // A new entry gets the next number after the highest one; indices 1 and 2 give 3.
                index = CurrentMonitorDeviceInfo.MonitorInfos.Max(r => r.Index) + 1;
            }

            // At most one entry is kept per WarnInfoType.
            var telemetry =
                CurrentMonitorDeviceInfo.MonitorInfos.FirstOrDefault(r => r.WarnInfoType == info.WarnInfoType);
            // 如果不是正常
            if (info.State != StateEnum.Normal)
            {
                // A new abnormal reading is appended with the next index.
                if (telemetry == null)
                {
                    info.Index = index;
                    CurrentMonitorDeviceInfo.MonitorInfos.Add(info);
                }
                else
                {
                    // An existing entry is replaced while keeping its Index, but the new entry
                    // moves to the end of the list. For example, [Memory, CPU] with a Memory
                    // update becomes [CPU, Memory], and FirstMonitorInfo switches to CPU.
                    info.Index = telemetry.Index;
                    CurrentMonitorDeviceInfo.MonitorInfos.Remove(telemetry);
                    CurrentMonitorDeviceInfo.MonitorInfos.Add(info);
                }
            }
            else if (telemetry != null)
            {
                // A Normal reading removes its entry and renumbers the rest; a Normal reading with
                // no entry only refreshes the timestamp and name.
                CurrentMonitorDeviceInfo.MonitorInfos.Remove(telemetry);
                SetMonitorIndex();
            }

            // The first remaining entry is the preview; with none left, the whole device row is
            // taken off the view.
            BaseViewModel.FirstMonitorInfo = CurrentMonitorDeviceInfo.MonitorInfos.FirstOrDefault();
            if (BaseViewModel.FirstMonitorInfo == null)
            {
                BaseViewModel.MonitorDeviceInfos.Clear();
            }
            else
            {
                // The device info is added once, and later calls edit the same object in place.
                if (!BaseViewModel.MonitorDeviceInfos.Contains(CurrentMonitorDeviceInfo))
                {
                    BaseViewModel.MonitorDeviceInfos.Add(CurrentMonitorDeviceInfo);
                }
            }
        }
    }

    public override void OnUnLoad()
    {
        base.OnUnLoad();
        // Uses the current DeviceMode Sn and the same tag as the registrations.
        ErrorInfoWebSocketRegistration.UnregisterSingleDeviceCard(DeviceMode?.Sn, WsHandlerTag);
    }

    public void NavigateToDeviceAlarmLog()
    {
        // Tracks ViewDeviceAlarm for the selected device, then routes to MonitorControl with index
        // 0.
        MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ViewDeviceAlarm, SelectDevice);

        RouterManager.Instance.MonitorRouter?.NavigateTo(MonitorRouterName.MonitorControl,
            new() { { "index", 0 } });
    }

    public void NavigateToProgramAlarmLog()
    {
        // Tracks ViewProgramAbnormal... the ViewProgramAlarm event for the selected device; the
        // route and its index 0 parameter are the same as the device alarm log.
        MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ViewProgramAlarm, SelectDevice);

        RouterManager.Instance.MonitorRouter?.NavigateTo(MonitorRouterName.MonitorControl,
            new() { { "index", 0 } });
    }

    protected override void OnCardClickAction(object obj)
    {
        NavigateToProgramAlarmLog();
    }

    protected override void OnMoreClickAction(object obj)
    {
        NavigateToDeviceAlarmLog();
    }

    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        // This card always uses the Details_normal details view.
        return MonitorHomeSettingDetailsViewType.Details_normal;
    }
}
