/*
 * Keeps a home card in step with the input source of the selected device. OnTreeItemModelChanged
 * removes the previous serial's handlers. For an online, logged-in device it builds a fresh
 * InputSourceBase, wires its SourceChanged callback and asks for a reload through the shared
 * debouncer. Each reload marks the card busy and asks InputSourceBase for the source mode. The
 * OnCompleteAction set on ErrorUCViewMode then calls SubScribe, which registers two handlers
 * tagged "InputSourceCard" for the serial. Those handlers recompute IsOuterDisconnecte, and source
 * changes also schedule another reload. The static class clears nine monitoring and media topics
 * for a given serial and tag.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Linq;
using System.Windows;
namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// Both public methods delegate to the same routine, so single and group device cards clear the
/// identical set of nine topics.
/// </summary>
internal static class ErrorInfoWebSocketRegistration
{
    public static void UnregisterSingleDeviceCard(string sn, string tag)
    {
        UnregisterAllTopics(sn, tag);
    }

    public static void UnregisterGroupDeviceCard(string sn, string tag)
    {
        UnregisterAllTopics(sn, tag);
    }

    private static void UnregisterAllTopics(string sn, string tag)
    {
        // A null or empty serial returns before WebSocketManager is touched, so nothing is
        // unregistered.
        if (string.IsNullOrEmpty(sn))
        {
            return;
        }

        var ws = WebSocketManager.Instance;
        ws.UnregisterTopicHandler(sn, MessageTopic.monitor_fpga_status, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.monitor_memory_info, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.monitor_cpu_temperature, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.monitor_board_temperature, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.devive_out_port_net, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.monitor_fan_speed, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.play_event, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.media_success, tag);
        ws.UnregisterTopicHandler(sn, MessageTopic.media_error, tag);
    }
}

/// <summary>
/// Home card showing the current input source; it follows screen_source_change and screen_source_state_change
/// for the selected device.
/// </summary>
public class InputSourceSettingItemViewModel : AbsSettingItemViewModel
{
    private const string TitleResourceName = "Control_InputSourceCurrent";
    /// <summary>
    /// Used both when SubScribe registers and when UnregisterInputSourceCardWebSocketTopics removes
    /// handlers, so the two sides must pass the same string.
    /// </summary>
    private const string WsHandlerTag = "InputSourceCard";



    /// <summary>
    /// True only when the link state is shown and the active source is external and reported as not
    /// linked, or has status 0.
    /// </summary>
    private bool _isOuterDisconnecte;
    #region VM属性

    public InputSourceBase InputSourceInfo
    {
        get => _inputSourceInfo;
        set => SetProperty(ref _inputSourceInfo, value);
    }
    /// <summary>
    /// Starts as an empty instance so bindings have an object before any device is chosen; each
    /// qualifying tree change replaces it.
    /// </summary>
    private InputSourceBase _inputSourceInfo = new InputSourceBase();

    #endregion

    /// <summary>
    /// Every reload request goes through this one instance, which is built with a three-second
    /// TimeSpan.
    /// </summary>
    private readonly Base.Utils.Helper.DispatcherDebouncer _debouncer = new(TimeSpan.FromSeconds(3));

    public InputSourceSettingItemViewModel()
    {
        IsSingleZoneButton = false;
    }

    /// <summary>
    /// Raises the change notification on every assignment, including one that repeats the current
    /// value.
    /// </summary>
    public bool IsOuterDisconnecte
    {
        get => _isOuterDisconnecte;
        set
        { 
            _isOuterDisconnecte = value;
            RaisePropertyChanged(nameof(IsOuterDisconnecte));
        }
    }

  

    /// <summary>
    /// Does nothing; this card reloads from OnTreeItemModelChanged and its WebSocket handlers
    /// instead.
    /// </summary>
    protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
    {

       
    }
    public override void OnTreeItemModelChanged(TreeItemModel model)
    {
        // Read before the base call, so it holds the serial of amt as it was on entry and the old
        // device's handlers can still be removed.
        var previousSn = amt?.Sn;
        base.OnTreeItemModelChanged(model);
        UnregisterInputSourceCardWebSocketTopics(previousSn);
        // Any other model or status leaves InputSourceInfo and IsSingleZoneButton as they were,
        // with no handlers registered.
        if (model is TreeDeviceItemModel treeDevice && treeDevice.Status == DeviceStatus.OnlineLogged)
        {
            // Example: if SFConfig is null, the second test gives !(false), which is true, so the
            // third test is short-circuited and IsSingleZoneButton becomes true. If SFConfig is
            // present, VideoSource.IsSupport being false also gives true.
            if (treeDevice.DeviceModel.IsJtDevice() ||
                !(treeDevice.DeviceModel.SFConfig?.ConfigInfo.VideoSource.InputSource.IsSupport ?? false) ||
                !treeDevice.DeviceModel.SFConfig.ConfigInfo.VideoSource.IsSupport == true)
            {
                IsSingleZoneButton = true;
            }
            else
            {
                IsSingleZoneButton = false;
            }
            
            // A fresh instance means no sources or flags from the previous device carry over.
            InputSourceInfo = new InputSourceBase();
            InputSourceInfo.SourceChanged = () =>
            {
                IsLoading = false;

                // Example: link state shown, selected source not inside and not linked gives true.
                // Any inside source, or no selection, gives false.
                IsOuterDisconnecte = InputSourceInfo.ShowSourceLinkState && InputSourceInfo.SelectSourceModel != null &&
                                     !InputSourceInfo.SelectSourceModel.IsInside &&
                                     !InputSourceInfo.SelectSourceModel.IsLinked;
            };
            InputSourceInfo.TreeDeviceModel = treeDevice;
            // Goes through the debouncer rather than calling GetInputSourceInfo directly.
            GetDatas();
        }
    }

    private void GetInputSourceInfo()
    {
        IsLoading = true;
        InputSourceInfo.HaveSourceConfig = true;
        InputSourceInfo.ControlEnable = false;
        // Set before SetWorking and GetInputSourceMode, so the subscription is in place whenever
        // the request completes.
        InputSourceInfo.ErrorUCViewMode.OnCompleteAction = (result) =>
        {
            SubScribe();
        };
        InputSourceInfo.ErrorUCViewMode.SetWorking();
        InputSourceInfo.GetInputSourceMode(true);
      
    }

    protected override void OnCardClickAction(object obj)
    {
        //点击卡片，打开设置详情
        MoreClickCommand.Execute(null);
    }

    /// <summary>
    /// Tells the base class which details page the card opens.
    /// </summary>
    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.InputSource;
    }

    public override void OnUnLoad()
    {
        // The serial is read before base.OnUnLoad runs, so the handlers are removed while amt
        // still refers to this device.
        var previousSn = amt?.Sn;
        UnregisterInputSourceCardWebSocketTopics(previousSn);
        base.OnUnLoad();
    }

    /// <summary>
    /// Removes only the two topics SubScribe registers; the nine topics in
    /// ErrorInfoWebSocketRegistration are separate.
    /// </summary>
    private void UnregisterInputSourceCardWebSocketTopics(string sn)
    {
        if (string.IsNullOrEmpty(sn))
        {
            return;
        }

        var wsManager = WebSocketManager.Instance;
        wsManager.UnregisterTopicHandler(sn, MessageTopic.screen_source_change, WsHandlerTag);
        wsManager.UnregisterTopicHandler(sn, MessageTopic.screen_source_state_change, WsHandlerTag);
    }

    /// <summary>
    /// Every screen_source_change message triggers a debounced full reload, even when the topic or serial
    /// does not match.
    /// </summary>
    private void SubScribe()
    {
        // Without a serial no handler is registered, so no live updates arrive until a later load
        // completes with one.
        if (string.IsNullOrEmpty(amt?.Sn))
        {
            return;
        }
        WebSocketManager.Instance.RegisterTopicHandler(amt?.Sn, MessageTopic.screen_source_change, false,
            (topic, sn, data) =>
            {
                // The topic and serial checks guard only the link-state update; the GetDatas call
                // below sits outside them.
                if (topic == MessageTopic.screen_source_change.ToString())
                {
                    if (sn.Equals(amt?.Sn))
                    {
                        // The payload bytes are read as UTF-8 JSON into the same message type used
                        // for screen_source_state_change.
                        WSMessage<WSScreenSourceStateChange> deviceNetMessage =
                            iJsonConvert.DeserializeObject<WSMessage<WSScreenSourceStateChange>>(
                                System.Text.Encoding.UTF8.GetString(data.Span));
                        NLogHelper.LogInfo($"InputSourceCard收到消息:{deviceNetMessage}");
                        if (deviceNetMessage?.data is { } wsNetworkState)
                        {
                            NLogHelper.LogInfo(
                                "InputSourceCard收到消息screen_source_change:" +
                                iJsonConvert.SerializeObject(wsNetworkState, 1));

                            // Example: an external source with SourceStatus 0 sets the flag. Any
                            // nonzero status, or an internal source, clears it.
                            IsOuterDisconnecte = InputSourceInfo.ShowSourceLinkState && !wsNetworkState.IsInternalSource &&
                                                 wsNetworkState.SourceStatus == 0;
                        }
                    }
                }

                GetDatas();
            }, WsHandlerTag);
        // This handler only recomputes the flag and never schedules a reload.
        WebSocketManager.Instance.RegisterTopicHandler(amt?.Sn, MessageTopic.screen_source_state_change, false,
            (topic, sn, data) =>
            {
                if (topic == MessageTopic.screen_source_state_change.ToString())
                {
                    WSMessage<WSScreenSourceStateChange> deviceNetMessage =
                        iJsonConvert.DeserializeObject<WSMessage<WSScreenSourceStateChange>>(
                            System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogInfo($"InputSourceCard收到消息:{deviceNetMessage}");
                    if (deviceNetMessage?.data is { } tData)
                    {
                        NLogHelper.LogInfo(
                            "InputSourceCard收到消息screen_source_state_change:" +
                            iJsonConvert.SerializeObject(tData, 1));
                        // Reset first, so a message whose Name matches no known source, or arrives
                        // before sources load, leaves the card shown as connected.
                        IsOuterDisconnecte = false;
                        if (InputSourceInfo.InputSourceModels.Count>0)
                        {
                            var currentCameraModel = InputSourceInfo.InputSourceModels.FirstOrDefault(r =>
                                r.SourceName.Equals(tData.Name));
                            if (currentCameraModel != null)
                            {
                                // Example: ShowSourceLinkState true, source external, checked and
                                // SourceStatus 0 gives true. An unchecked source gives false even
                                // with status 0.
                                IsOuterDisconnecte = InputSourceInfo.ShowSourceLinkState &&
                                                     !currentCameraModel.IsInside &&
                                                     currentCameraModel.IsChecked &&
                                                     tData.SourceStatus == 0;
                            }
                        }
                    }
                }
            }, WsHandlerTag);
    }

    /// <summary>
    /// Public entry for reloads; both the tree change and screen_source_change messages use it.
    /// </summary>
    public void GetDatas()
    {
        _debouncer.Debounce(() =>
        {
            GetInputSourceInfo();
        });
    }
}
