/*
 * Sends command frames over one TCP connection and hands each reply back to the request that sent
 * it. Add gives each request a new sequence, parks it in the shared pending map and writes the
 * frame from BuildFrame. ReceiveLoopAsync reads frames and delivers each reply to the request with
 * the same sequence. A reply, the 30-second timer, a send error and Close all race to TryRemove
 * the same sequence, so each request gets exactly one callback. The owner must run
 * ReceiveLoopAsync for replies to arrive, and call Close after it ends.
 */
using Brireria.Base.Log;
using Newtonsoft.Json.Linq;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Brireria.Base.Network.Tcp
{
    /// <summary>
    /// 一条终端TCP连接上的请求：发送命令帧，按序号把应答交回对应请求。
    /// 帧（小端，与UDP搜索包同一包头布局）：0 标志(int) | 4 序号(int) | 8 类型(short) | 10 命令(short)
    /// | 12 参数1(short) | 14 参数2(short) | 16 数据长度(int) | 20 数据校验(short) | 22 包头校验(short) | 24 数据(UTF-8 JSON)。
    /// 应答帧带回请求的序号，数据为 {"errorCode":0,"errorDiscription":"","data":...}。
    /// </summary>
    public class RequestQueue
    {
        public const int HeaderSize = 24;
        /// <summary>
        /// Every frame must start with this value; ReceiveLoopAsync stops reading when a header
        /// lacks it.
        /// </summary>
        public const int PacketFlag = 0x4E4F5641;
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        /// <summary>
        /// Requests still waiting, keyed by sequence; whoever removes an entry first owns its
        /// single callback.
        /// </summary>
        private readonly ConcurrentDictionary<int, IRequest> _pending = new ConcurrentDictionary<int, IRequest>();
        private int _sequence;

        internal RequestQueue(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        /// <summary>
        /// 发送请求；应答、超时或断开时调用请求的回调
        /// </summary>
        public void Add(IRequest request)
        {
            var sequence = Interlocked.Increment(ref _sequence);
            // Registered before writing, so a reply that comes back before Write returns still
            // finds its request.
            _pending[sequence] = request;
            try
            {
                var frame = BuildFrame(sequence, request.Type, request.Command, request.Arg1, request.Arg2, request.GetBody());
                lock (_sendLock)
                {
                    _stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogWarn(LogModuleType.Network, $"tcp send {request.Type}/{request.Command} failed: {ex.Message}");
                // TryRemove skips the callback if Close already failed this request.
                if (_pending.TryRemove(sequence, out _))
                    request.OnFailed(new DetailDescription(ex.Message), (int)ErrorResult.ErrorType.ConnectBroken);
                return;
            }

            // The timer starts only after a successful write. If a reply or Close removed the
            // entry first, TryRemove fails and nothing is reported.
            Task.Delay(RequestTimeout).ContinueWith(_ =>
            {
                if (_pending.TryRemove(sequence, out var timedOut))
                    timedOut.OnFailed(new DetailDescription("TCP请求超时"), (int)ErrorResult.ErrorType.ConnectTimeout);
            });
        }

        /// <summary>
        /// 组一帧；终端端与测试用同一格式
        /// </summary>
        public static byte[] BuildFrame(int sequence, short type, short command, short arg1, short arg2, byte[] body)
        {
            // Example: a 10-byte body gives a 34-byte frame whose length field holds 10.
            var frame = new byte[HeaderSize + body.Length];
            var span = frame.AsSpan();
            BinaryPrimitives.WriteInt32LittleEndian(span, PacketFlag);
            BinaryPrimitives.WriteInt32LittleEndian(span[4..], sequence);
            BinaryPrimitives.WriteInt16LittleEndian(span[8..], type);
            BinaryPrimitives.WriteInt16LittleEndian(span[10..], command);
            BinaryPrimitives.WriteInt16LittleEndian(span[12..], arg1);
            BinaryPrimitives.WriteInt16LittleEndian(span[14..], arg2);
            BinaryPrimitives.WriteInt32LittleEndian(span[16..], body.Length);
            Array.Copy(body, 0, frame, HeaderSize, body.Length);
            // The body checksum goes in first because bytes 20–21 are inside the 22 bytes that the
            // header checksum covers.
            BinaryPrimitives.WriteInt16LittleEndian(span[20..], CheckSum(frame, HeaderSize, body.Length));
            BinaryPrimitives.WriteInt16LittleEndian(span[22..], CheckSum(frame, 0, 22));
            return frame;
        }

        /// <summary>
        /// 有符号字节累加和
        /// </summary>
        public static short CheckSum(byte[] buffer, int offset, int count)
        {
            // Each byte is read as signed and added to a short, which wraps on overflow in the
            // default unchecked context; bytes 0x01 and 0xFF sum to 1 + (-1) = 0.
            short sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += (sbyte)buffer[i];
            return sum;
        }

        internal async Task ReceiveLoopAsync()
        {
            var header = new byte[HeaderSize];
            try
            {
                while (true)
                {
                    await _stream.ReadExactlyAsync(header);
                    var length = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(16));
                    // With a bad flag, header checksum or negative length, the next frame boundary
                    // is unknown. The loop returns and leaves closing to the caller.
                    if (BinaryPrimitives.ReadInt32LittleEndian(header) != PacketFlag
                        || BinaryPrimitives.ReadInt16LittleEndian(header.AsSpan(22)) != CheckSum(header, 0, 22)
                        || length < 0)
                    {
                        NLogHelper.LogWarn(LogModuleType.Network, "tcp 收到无效包头，断开连接");
                        return;
                    }

                    var body = new byte[length];
                    await _stream.ReadExactlyAsync(body);
                    var sequence = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                    // A reply whose request already timed out is still read in full and then
                    // dropped, so the next header stays aligned.
                    if (!_pending.TryRemove(sequence, out var request))
                        continue;
                    try
                    {
                        // An empty body becomes an empty object: errorCode falls back to 0, and
                        // the message and data are null. Parse or callback errors are logged
                        // below, and the loop goes on.
                        var json = length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(body));
                        request.OnResponse(json.Value<int?>("errorCode") ?? 0, json.Value<string>("errorDiscription"), json["data"]);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.Network, $"tcp 应答处理异常 seq={sequence}", ex);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is ObjectDisposedException || ex is SocketException)
            {
                // 连接断开
            }
        }

        internal void Close()
        {
            // The socket is closed first, so the receive loop and any later writes fail. Then
            // every request still pending is failed as ConnectBroken.
            _client.Close();
            foreach (var sequence in _pending.Keys)
            {
                if (_pending.TryRemove(sequence, out var request))
                    request.OnFailed(new DetailDescription("TCP连接中断"), (int)ErrorResult.ErrorType.ConnectBroken);
            }
        }
    }
}
