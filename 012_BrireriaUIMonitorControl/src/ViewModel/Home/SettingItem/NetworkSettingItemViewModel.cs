/*
 * Shows the selected device's network connection type and 4G signal strength on a home card,
 * driven by two WebSocket topics. OnTreeItemModelChanged removes the previous serial's handlers
 * and resets State and NetImage to their defaults. For an online, logged-in device it passes the
 * DeviceModel to NetWorkService and then calls Subcribe. The device_net handler picks image and
 * text resource keys from the network type and records whether 4G is active. The
 * device_net_mobile_level handler acts only while that flag is set and turns the signal level into
 * a text key. stateKey and netImageKey keep the last chosen keys, so language and theme changes
 * can reload the text and image.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.UI.Common.Component;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

public class NetworkSettingItemViewModel : AbsSettingItemViewModel
{
    /// <summary>
    /// Passed both when registering in Subcribe and when unregistering, so the two must match.
    /// </summary>
    private const string WsHandlerTag = "NetworkSettingItemViewModel";
    /// <summary>
    /// Used as the shown placeholder and also as the fallback when a state resource lookup fails in
    /// LanguageChanged.
    /// </summary>
    private const string DefaultState = "--";
    /// <summary>
    /// The wireless image doubles as the default image shown before any device_net message.
    /// </summary>
    private const string DefaultNetImageKey = "Control_NetWifi_DrawingImage";
    #region VM属性

    public string State
    {
        get => _state;
        set
        {
            _state = value;
            RaisePropertyChanged(nameof(State));
        }
    }
    private string _state;


    /// <summary>
    /// Written by the device_net handler and read as a gate by the device_net_mobile_level handler,
    /// so signal messages count only after 4G has been reported.
    /// </summary>
    public bool Is4GConnected
    {
        get => _is4GConnected;
        set
        {
            _is4GConnected = value;
            RaisePropertyChanged(nameof(Is4GConnected));
        }
    }
    private bool _is4GConnected;

    public DrawingImage NetImage
    {
        get => _netImage;
        set
        {
            _netImage = value;
            RaisePropertyChanged(nameof(NetImage));
        }
    }
    private DrawingImage _netImage;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            RaisePropertyChanged(nameof(IsLoading));
        }
    }
    private bool _isLoading;
    #endregion

    /// <summary>
    /// Holds the key of the image last chosen, so UpdateNetImage can fetch the themed version of
    /// the same image.
    /// </summary>
    private string netImageKey = "Control_NetWifi_DrawingImage";
    /// <summary>
    /// Starts as "--", so a language change before any message looks up "--" and falls back to
    /// "--".
    /// </summary>
    private string stateKey = DefaultState;

    public NetworkSettingItemViewModel()
    {
        NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(DefaultNetImageKey);
        State = DefaultState;
        // Both handlers are registered once here and stay for the lifetime of the view model.
        RegisterLanguageChangedHandler(LanguageChanged);
        RegisterThemeChangedHandler(UpdateNetImage);
    }


    private void UpdateNetImage(object sender, Config.AppThemeType e)
    {
        // Reloads by key rather than keeping the old DrawingImage, so the image picked from the
        // last message follows the new theme.
        NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(netImageKey);

    }
    /// <summary>
    /// 语言变化修改显示值
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LanguageChanged(object sender, Config.LanguageType e)
    {
        // In the 4G case device_net does not change stateKey, so the key from the last signal
        // message or earlier state is used.
        State = ResourceDictionaryManager.GetResource(stateKey, DefaultState);
    }
  
  

    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.Network;
    }

    public override void OnUnLoad()
    {
        // The serial is read before base.OnUnLoad, so the handlers for this device can be removed.
        var previousSn = amt?.Sn;
        UnregisterNetworkCardWebSocketTopics(previousSn);
        base.OnUnLoad();
    }

    protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
    {
     
    }
    
    public override void OnTreeItemModelChanged(TreeItemModel model)
    {
        // Read before the base call so it reflects amt as it was on entry, letting the old
        // device's handlers be removed.
        var previousSn = amt?.Sn;
        base.OnTreeItemModelChanged(model);
        UnregisterNetworkCardWebSocketTopics(previousSn);
        // The chained assignment sets State to "--" and then stateKey to the same value.
        // netImageKey is left as it was.
        stateKey = State = DefaultState;
        NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(DefaultNetImageKey);
        if (model is TreeDeviceItemModel treeDevice && treeDevice.Status == DeviceStatus.OnlineLogged)
        {
            // NetWorkService receives the model before the handlers are registered.
            NetWorkService.Instance.SetDeviceModel(treeDevice.DeviceModel);
            Subcribe();
        }
    }

    /// <summary>
    /// Removes only the two topics registered in Subcribe; a null or empty serial removes nothing.
    /// </summary>
    private void UnregisterNetworkCardWebSocketTopics(string sn)
    {
        if (string.IsNullOrEmpty(sn))
        {
            return;
        }

        var wsManager = WebSocketManager.Instance;
        wsManager.UnregisterTopicHandler(sn, MessageTopic.device_net, WsHandlerTag);
        wsManager.UnregisterTopicHandler(sn, MessageTopic.device_net_mobile_level, WsHandlerTag);
    }

    public void Subcribe()
    {
        // Without a serial no handlers are registered, and the card stays at its defaults.
        if (string.IsNullOrEmpty(amt?.Sn))
        {
            return;
        }
        WebSocketManager.Instance.RegisterTopicHandler(amt?.Sn, MessageTopic.device_net, true, (topic, sn, data) =>
        {
            // Compares against the enum member name, so only messages for the device_net topic are
            // decoded.
            if (topic == MessageTopic.device_net.ToString())
            {
                WSMessage<WSNetworkState> deviceNetMessage =
                    iJsonConvert.DeserializeObject<WSMessage<WSNetworkState>>(
                        System.Text.Encoding.UTF8.GetString(data.Span));
                NLogHelper.LogDebug($"收到消息:{deviceNetMessage}");
                if (deviceNetMessage?.data is {} wsNetworkState)
                {
                    NLogHelper.LogDebug(
                        "收到消息device_net:" + iJsonConvert.SerializeObject(wsNetworkState, 1));
                    // The integer type is cast to NetworkType. A value matching none of the cases
                    // leaves State and NetImage unchanged, but Is4GConnected is still updated
                    // below.
                    switch ((NetworkType)wsNetworkState.NetworkType)
                    {
                        // Example: type Unconnected sets stateKey to "Monitor_WireDisConnected"
                        // and netImageKey to "Control_NetDisConnected_DrawingImage", then loads
                        // both resources.
                        case NetworkType.Unconnected:
                            //未连接
                            stateKey = "Monitor_WireDisConnected";
                            State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                            netImageKey = "Control_NetDisConnected_DrawingImage";
                            NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(netImageKey); 
                            break;
                        case NetworkType.Wired:
                            //有线
                            netImageKey = "Control_NetWire_DrawingImage";
                            NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(netImageKey);
                            stateKey = "Control_NetWorkWiredConnected";
                            State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                            break;
                        case NetworkType.Wireless:
                            //无线
                            netImageKey = DefaultNetImageKey;
                            NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(netImageKey);
                            stateKey = "Control_NetWorkWifiConnected";
                            State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                            break;
                        // Only the image changes here; State and stateKey are left for the
                        // device_net_mobile_level handler to set.
                        case NetworkType.Cellular4G:
                            //4G
                            netImageKey = "Control_Net4G_DrawingImage";
                            NetImage = ResourceDictionaryManager.GetResourceObj<DrawingImage>(netImageKey);
                            break;
                    }

                    // Any type other than Cellular4G makes this false, which makes the signal
                    // handler ignore later messages.
                    Is4GConnected = wsNetworkState.NetworkType == (int)NetworkType.Cellular4G;
                }
            }
        }, WsHandlerTag);
        WebSocketManager.Instance.RegisterTopicHandler(amt?.Sn, MessageTopic.device_net_mobile_level, true,
            (topic, sn, data) =>
            {
                // The gate runs before the topic check and before decoding, so signal payloads are
                // skipped entirely while not on 4G.
                if (!Is4GConnected)
                {
                    return;
                }

                if (topic == MessageTopic.device_net_mobile_level.ToString())
                {
                    WSMessage<WS4GSingal> deviceNetMessage =
                        iJsonConvert.DeserializeObject<WSMessage<WS4GSingal>>(
                            System.Text.Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogDebug(
                        $"收到消息device_net_mobile_level:{deviceNetMessage}");
                    if (deviceNetMessage?.data is { } wsNetworkState)
                    {
                        NLogHelper.LogDebug("收到消息:" +
                                            iJsonConvert.SerializeObject(wsNetworkState, 1));
                        // Level -1 maps to the error text, 0–2 to "Monitor_4GSignl1", 3–4 to
                        // "Monitor_4GSignl2" and 5 to "Monitor_4GSignl3". Example: Value 4 gives
                        // "Monitor_4GSignl2". Any other value leaves State unchanged.
                        switch (wsNetworkState.Value)
                        {
                            case -1:
                                //异常
                                stateKey = "Monitor_4GSignlError";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 0:
                                //差
                                stateKey = "Monitor_4GSignl1";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 1:
                                //差
                                stateKey = "Monitor_4GSignl1";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 2:
                                //差
                                stateKey = "Monitor_4GSignl1";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 3:
                                //中
                                stateKey = "Monitor_4GSignl2";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 4:
                                //中
                                stateKey = "Monitor_4GSignl2";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                            case 5:
                                //强
                                stateKey = "Monitor_4GSignl3";
                                State = ResourceDictionaryManager.GetResource(stateKey, (string)null);
                                break;
                        }

                    }
                }
            }, WsHandlerTag);

    }
}
