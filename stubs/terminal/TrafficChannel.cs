// Stand-in for the LED display terminal (a device, not rebuilt): its traffic-protocol UDP port and its
// real-time log. The device code sends traffic commands straight to UDP port 5000 of the terminal's
// address (DeviceModel.TrafficPort); a datagram holds the same bytes as the gateway's jt/traffic/udp
// and is answered to its sender with the same reply. "Diagnostics on" (34 ip[4] port(lo,hi)) makes the
// terminal connect to that address and send each traffic command it gets and its answer from then on,
// framed as the program's TcpServer reads them (2-byte little-endian length, then UTF-8 JSON
// {time, type, ip, direct, obj}); "diagnostics off" (35) ends that.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

internal sealed class TrafficChannel : IDisposable
{
    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _cts = new();
    private readonly Func<byte[], byte[]> _handle;

    public int Port { get; }

    public TrafficChannel(IPAddress address, int port, Func<byte[], byte[]> handle)
    {
        _handle = handle;
        _udp = new UdpClient(new IPEndPoint(address, port));
        Port = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = Task.Run(ReceiveLoopAsync);
    }

    private async Task ReceiveLoopAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try { received = await _udp.ReceiveAsync(_cts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { continue; }

            byte[] reply;
            try { reply = _handle(received.Buffer); }
            catch (FormatException) { continue; } // an opcode the terminal does not know gets no answer
            try { await _udp.SendAsync(reply, received.RemoteEndPoint, _cts.Token).ConfigureAwait(false); }
            catch (Exception) when (!_cts.IsCancellationRequested) { }
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _udp.Dispose();
    }
}

/// <summary>
/// The real-time log: one connection back to the address "diagnostics on" named, fed with every traffic
/// command the terminal gets and its answer, as UDP-type lines {time, type 1, ip (the terminal's), direct
/// (1 received, 0 sent), obj (the bytes)}.
/// </summary>
internal sealed class RealTimeLog(TerminalServer server)
{
    private const int UdpLine = 1;

    private readonly object _sync = new();
    private TcpClient? _client;

    /// <summary>Connects to the log server; false when it cannot be reached.</summary>
    public bool Start(IPAddress address, int port)
    {
        Stop();
        var client = new TcpClient(address.AddressFamily);
        try
        {
            if (!client.ConnectAsync(address, port).Wait(TimeSpan.FromSeconds(3))) throw new TimeoutException();
        }
        catch (Exception)
        {
            client.Dispose();
            server.State.AddLog($"diagnostics: {address}:{port} cannot be reached");
            return false;
        }
        lock (_sync) _client = client;
        server.State.AddLog($"diagnostics on: log to {address}:{port}");
        return true;
    }

    public void Stop()
    {
        TcpClient? client;
        lock (_sync) (client, _client) = (_client, null);
        if (client == null) return;
        client.Dispose();
        server.State.AddLog("diagnostics off");
    }

    public void Frame(byte[] bytes, bool received)
    {
        byte[] body = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["time"] = new DateTimeOffset(server.State.NowUtc).ToUnixTimeMilliseconds(), ["type"] = UdpLine,
            ["ip"] = server.Address.ToString(), ["direct"] = received ? 1 : 0,
            ["obj"] = new JsonArray([.. bytes.Select(b => (JsonNode?)(int)b)]),
        }.ToJsonString());
        lock (_sync)
        {
            if (_client == null) return;
            try { _client.GetStream().Write([(byte)body.Length, (byte)(body.Length >> 8), .. body]); }
            catch (Exception) { _client.Dispose(); _client = null; } // the log server went away
        }
    }
}
