/*
 * Small types for the TCP layer: an endpoint with a caller tag, an error description whose
 * property name matches the terminal's field, and local error codes.
 */
namespace Brireria.Base.Network.Tcp
{
    /// <summary>
    /// 终端TCP连接地址
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(string ip, int port, object tag)
        {
            Ip = ip;
            Port = port;
            Tag = tag;
        }

        public string Ip { get; }

        public int Port { get; }

        /// <summary>
        /// 调用方附带的对象，连接不使用
        /// </summary>
        public object Tag { get; }

        /// <summary>
        /// Formats as ip:port, so Ip "host" with port 8000 prints host:8000.
        /// </summary>
        public override string ToString() => $"{Ip}:{Port}";
    }

    /// <summary>
    /// 连接或请求失败的说明
    /// </summary>
    public class DetailDescription
    {
        public DetailDescription(string errorDiscription)
        {
            this.errorDiscription = errorDiscription;
        }

        /// <summary>
        /// 终端或本地给出的错误描述（字段名与终端报文一致）
        /// </summary>
        public string errorDiscription { get; }

        /// <summary>
        /// Lets callers read the description without the terminal's spelling of the field.
        /// </summary>
        public string Message => errorDiscription;
    }

    /// <summary>
    /// TCP请求的本地错误码（终端返回的错误码原样透传）
    /// </summary>
    public static class ErrorResult
    {
        public enum ErrorType
        {
            /// <summary>
            /// Explicit values fix the numbers callers compare against.
            /// </summary>
            ConnectFail = 2,
            ConnectTimeout = 3,
            ConnectBroken = 4,
        }
    }
}
