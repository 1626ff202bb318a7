/*
 * Handles a device's real-screen-resolution WebSocket message. It looks up the device by serial
 * number and ignores devices that do not support the feature. It then parses the UTF-8 JSON
 * payload as a WSMessage<ScreenSize> and passes a non-negative width and height to
 * DeviceListService. Any exception from parsing or from the update is logged and not rethrown.
 */
using System;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using brireria.Core.Device;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;

namespace Brireria.Bll.Device.Monitor;

/// <summary>
/// 处理设备上报的屏幕分辨率 WS 消息（Topic.ScreenResolution）。
/// </summary>
public sealed class ScreenResolutionCriticalTopicHandler : ICriticalWebSocketTopicHandler
{
    public MessageTopic Topic => MessageTopic.screen_display_realScreenResolution;
    public bool IsSticky => false;

    public void Handle(string sn, ReadOnlyMemory<byte> data)
    {
        // An unknown serial number, or a lookup that yields no device, ends handling silently with
        // no log.
        if (!DeviceManager.Instance.QueryDeviceModelsBySn(sn, out var device) || device == null)
            return;
        if (!device.IsRealScreenResolutionSupport())
            return;
        try
        {
            var wsMsg = iJsonConvert.DeserializeObject<WSMessage<ScreenSize>>(
                System.Text.Encoding.UTF8.GetString(data.Span));
            var s = wsMsg?.data;
            // A message whose data field is missing or null deserializes to null here and is only
            // logged at debug level.
            if (s == null)
            {
                NLogHelper.LogDebug(LogModuleType.Device,
                    $"[ScreenResolution] WS 负载 data 为空 sn={sn}");
                return;
            }

            // Only negative sizes are rejected, so a 0×0 report still resets the screen size.
            if (s.Width < 0 || s.Height < 0)
            {
                NLogHelper.LogDebug(LogModuleType.Device,
                    $"[ScreenResolution] WS 无效宽高 sn={sn} Width={s.Width} Height={s.Height}");
                return;
            }

            // This call sits inside the try, so an exception from the update is logged as a
            // deserialization error.
            DeviceListService.Instance.ResetScreenSizeFromDevice(device, s.Width, s.Height);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Device,
                "[ScreenResolution] 反序列化异常", ex);
        }
    }
}
