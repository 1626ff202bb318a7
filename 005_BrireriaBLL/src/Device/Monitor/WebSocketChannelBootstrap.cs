/*
 * Registers the screen-resolution handler as a critical WebSocket topic handler, then touches
 * WebSocketManager.Instance, so registration happens before that first access.
 */
using Brireria.Core.Device.WebSocketChannel;

namespace Brireria.Bll.Device.Monitor
{
    public static class WebSocketChannelBootstrap
    {
        public static void Initialize()
        {
            WebSocketManager.RegisterCriticalTopicHandlers(
                new ICriticalWebSocketTopicHandler[] { new ScreenResolutionCriticalTopicHandler() });

            _ = WebSocketManager.Instance;
        }
    }
}
