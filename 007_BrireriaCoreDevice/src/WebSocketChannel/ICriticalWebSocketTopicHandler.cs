using Brireria.Core.Device.WebSocketChannel.Model;
using System;

namespace Brireria.Core.Device.WebSocketChannel
{
    /// <summary>
    /// 需要在消息到达时同步处理的关键Topic处理器接口
    /// </summary>
    public interface ICriticalWebSocketTopicHandler
    {
        /// <summary>
        /// 处理的消息主题
        /// </summary>
        MessageTopic Topic { get; }

        /// <summary>
        /// 是否是粘性主题（新订阅者需要获取上一条消息）
        /// </summary>
        bool IsSticky => false;

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="sn">设备序列号</param>
        /// <param name="data">消息数据（内存块，需在方法内处理完毕）</param>
        void Handle(string sn, ReadOnlyMemory<byte> data);
    }
}
