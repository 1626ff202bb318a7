/*
 * Wraps one terminal command: four short header fields, a body built from TRequest, and success
 * and error callbacks. GetBody builds the UTF-8 JSON payload. Whichever of OnResponse and OnFailed
 * arrives first completes the request and fires one callback; later calls are ignored. On success
 * the reply's data token is converted to TResponse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brireria.Base.Network.Tcp
{
    /// <summary>
    /// 放入 <see cref="RequestQueue"/> 的一条终端命令
    /// </summary>
    public interface IRequest
    {
        short Type { get; }
        short Command { get; }
        short Arg1 { get; }
        short Arg2 { get; }

        /// <summary>
        /// 请求体（UTF-8 JSON）
        /// </summary>
        byte[] GetBody();

        /// <summary>
        /// 终端应答：errorCode为0时交给成功回调
        /// </summary>
        void OnResponse(int errorCode, string errorDiscription, JToken data);

        /// <summary>
        /// 本地失败（未发出、超时、连接中断）
        /// </summary>
        void OnFailed(DetailDescription description, int errorCode);
    }

    /// <summary>
    /// 请求数据为TRequest、应答data反序列化为TResponse的命令
    /// </summary>
    public class ObjectRequest<TRequest, TResponse> : IRequest
    {
        private readonly TRequest _data;
        private readonly Action<object, int> _onSuccess;
        private readonly Action<DetailDescription, int> _onError;
        /// <summary>
        /// Starts at 0; Interlocked.Exchange sets it to 1 atomically, so concurrent response and
        /// failure paths cannot both fire callbacks.
        /// </summary>
        private int _completed;

        /// <param name="type">命令类型</param>
        /// <param name="command">命令号</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        /// <param name="data">请求数据，null时不带请求体</param>
        /// <param name="onSuccess">应答数据（TResponse或null）与错误码0</param>
        /// <param name="onError">错误说明与错误码</param>
        public ObjectRequest(int type, int command, int arg1, int arg2, TRequest data,
            Action<object, int> onSuccess, Action<DetailDescription, int> onError)
        {
            // Each cast keeps only the low 16 bits, so 70000 would become 4464.
            Type = (short)type;
            Command = (short)command;
            Arg1 = (short)arg1;
            Arg2 = (short)arg2;
            _data = data;
            _onSuccess = onSuccess;
            _onError = onError;
        }

        public short Type { get; }
        public short Command { get; }
        public short Arg1 { get; }
        public short Arg2 { get; }

        public byte[] GetBody()
        {
            // No data gives an empty body, not the text "null".
            if (_data == null)
                return Array.Empty<byte>();
            // 字符串按原样发送（已是JSON），其余对象序列化为JSON
            var json = _data is string text ? text : JsonConvert.SerializeObject(_data);
            return System.Text.Encoding.UTF8.GetBytes(json);
        }

        public void OnResponse(int errorCode, string errorDiscription, JToken data)
        {
            if (Interlocked.Exchange(ref _completed, 1) != 0)
                return;
            if (errorCode != 0)
            {
                // A non-zero terminal code goes to onError together with the terminal's
                // description.
                _onError?.Invoke(new DetailDescription(errorDiscription), errorCode);
                return;
            }

            // A missing or JSON null token yields null; anything else is converted by Json.NET
            // into TResponse.
            var result = data == null || data.Type == JTokenType.Null ? null : (object)data.ToObject<TResponse>();
            _onSuccess?.Invoke(result, errorCode);
        }

        public void OnFailed(DetailDescription description, int errorCode)
        {
            if (Interlocked.Exchange(ref _completed, 1) != 0)
                return;
            _onError?.Invoke(description, errorCode);
        }
    }
}
