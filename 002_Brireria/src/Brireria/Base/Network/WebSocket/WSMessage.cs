namespace Brireria.Base.Network.WebSocket
{
    /// <summary>
    /// 终端WebSocket报文：{"topic":"...","data":{...}}
    /// </summary>
    public class WSMessage<T>
    {
        public string topic { get; set; }

        public T data { get; set; }

        /// <summary>
        /// 报文的data部分；报文没有data时为默认值
        /// </summary>
        public T GetData()
        {
            return data;
        }
    }

    /// <summary>
    /// WebSocket报文data部分的基类
    /// </summary>
    public class WSBaseData
    {
    }

    /// <summary>
    /// <see cref="BrireriaWebSocketClient.ConnectionStatusChanged"/> 报告的状态（以ToString()传出）
    /// </summary>
    public enum WebSocketConnectionState
    {
        Connected,
        ReceiveFailed,
        Closed,
    }
}
