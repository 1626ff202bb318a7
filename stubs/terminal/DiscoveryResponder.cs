// Stand-in for the LED display terminal (a device, not rebuilt): answers the UDP search packet
// (24-byte header, flag 0x4E4F5641, type 0x8855, arg1 0x81 = search all) with a search-info packet
// (arg1 0x01) whose JSON payload names the terminal, its IP and its ports.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

internal sealed class DiscoveryResponder : IDisposable
{
    private const int PacketFlag = 0x4E4F5641;
    private const ushort MatchingCode = 0x8855;
    private const ushort WhatSearchAll = 0x81;
    private const ushort WhatSearchInfo = 0x01;
    private const int HeaderSize = 24;

    private readonly TerminalServer _server;
    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _cts = new();

    public int Port { get; }
    public int RepliesSent { get; private set; }

    public DiscoveryResponder(TerminalServer server, IPAddress address, int port)
    {
        _server = server;
        _udp = new UdpClient(new IPEndPoint(address, port));
        Port = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = Task.Run(ReceiveLoopAsync);
    }

    private async Task ReceiveLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try
            {
                received = await _udp.ReceiveAsync(_cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { return; }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { continue; }

            if (!IsSearchRequest(received.Buffer)) continue;
            byte[] reply = BuildPacket(Encoding.UTF8.GetBytes(BuildIdentity().ToJsonString(GatewayApi.Plain)));
            try
            {
                await _udp.SendAsync(reply, received.RemoteEndPoint, _cts.Token).ConfigureAwait(false);
                RepliesSent++;
            }
            catch (Exception) when (!_cts.IsCancellationRequested) { }
        }
    }

    /// <summary>The JSON the device code reads as its SearchResultDeviceModel.</summary>
    private JsonObject BuildIdentity()
    {
        var s = _server.State;
        string ip = _server.Address.ToString();
        return new JsonObject
        {
            ["productName"] = s.ProductName,
            ["platform"] = s.Platform,
            ["sn"] = s.Sn,
            ["width"] = s.ScreenWidth,
            ["height"] = s.ScreenHeight,
            ["aliasName"] = s.AliasName,
            ["key"] = s.Key,
            ["ftpPort"] = 0,
            ["tcpPort"] = _server.TcpPort,
            ["syssetFtpPort"] = 0,
            ["syssetTcpPort"] = _server.SyssetTcpPort,
            ["modelId"] = s.ModelId,
            ["privacy"] = false,
            ["terminalEntrancePortHttps"] = _server.HttpsPort,
            ["terminalEntrancePortWebSocket"] = _server.WebSocketPort,
            ["maxWidth"] = s.ScreenWidth,
            ["maxHeght"] = s.ScreenHeight,
            ["ipBeans"] = new JsonArray(new JsonObject { ["type"] = 0, ["ip"] = ip, ["priority"] = 0 }),
        };
    }

    private static bool IsSearchRequest(byte[] p)
    {
        if (p.Length < HeaderSize) return false;
        if (BitConverter.ToInt32(p, 0) != PacketFlag) return false;
        if (BitConverter.ToInt16(p, 22) != CheckSum(p, 0, 22)) return false;
        return (ushort)BitConverter.ToInt16(p, 8) == MatchingCode && (ushort)BitConverter.ToInt16(p, 10) == WhatSearchAll;
    }

    /// <summary>Same layout and signed-byte checksums as the device code's packets, little-endian.</summary>
    private static byte[] BuildPacket(byte[] data)
    {
        var p = new byte[HeaderSize + data.Length];
        Array.Copy(data, 0, p, HeaderSize, data.Length);
        BitConverter.TryWriteBytes(p.AsSpan(0), PacketFlag);
        BitConverter.TryWriteBytes(p.AsSpan(4), -1);
        BitConverter.TryWriteBytes(p.AsSpan(8), unchecked((short)MatchingCode));
        BitConverter.TryWriteBytes(p.AsSpan(10), (short)WhatSearchInfo);
        BitConverter.TryWriteBytes(p.AsSpan(12), 1);
        BitConverter.TryWriteBytes(p.AsSpan(16), data.Length);
        BitConverter.TryWriteBytes(p.AsSpan(20), CheckSum(p, HeaderSize, data.Length));
        BitConverter.TryWriteBytes(p.AsSpan(22), CheckSum(p, 0, 22));
        return p;
    }

    private static short CheckSum(byte[] buffer, int offset, int count)
    {
        short sum = 0;
        for (int i = 0; i < count; i++) sum += (sbyte)buffer[offset + i];
        return sum;
    }

    public void Dispose()
    {
        _cts.Cancel();
        _udp.Dispose();
    }
}
