/*
 * Runs a minimal DHCP server on port 67 of one local address and hands out addresses inside that
 * interface's subnet. Start derives the network and mask, binds a broadcast-capable UdpClient and
 * launches a background receive loop; Stop cancels the loop and closes the socket. Each datagram
 * goes through HandlePacket, which checks the BOOTP header and reads the options. Under a lock it
 * then looks up or updates the lease table, which is keyed by MAC, before BuildReply forms the
 * answer. Addresses are handled as big-endian uints, so subnet tests are plain bit masks.
 */
using Brireria.Base.Log;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Brireria.Base.Network.Dhcp
{
    /// <summary>
    /// 网卡无网关（电脑直连终端）时，在该网卡上分配IP的DHCP服务（RFC 2131：DISCOVER/OFFER、REQUEST/ACK/NAK、RELEASE）
    /// </summary>
    public class DhcpServer
    {
        private const int ServerPort = 67;
        private const int ClientPort = 68;
        /// <summary>
        /// 86400 seconds, sent in every OFFER and ACK; the table drops an entry only on RELEASE.
        /// </summary>
        private const uint LeaseSeconds = 24 * 3600;
        /// <summary>
        /// Four-byte marker that must sit at offset 236 of a request before any option is read; it
        /// is copied into every reply.
        /// </summary>
        private static readonly byte[] MagicCookie = { 99, 130, 83, 99 };

        /// <summary>
        /// Keyed by the client hardware address as BitConverter hex text; each MAC holds one
        /// address, so a client that requests again overwrites its own entry.
        /// </summary>
        private readonly Dictionary<string, IPAddress> _leases = new Dictionary<string, IPAddress>();
        private readonly object _lock = new object();
        private UdpClient _udpClient;
        private CancellationTokenSource _cts;
        private uint _network;
        private uint _mask;

        /// <summary>
        /// 服务所在网卡的IP
        /// </summary>
        public IPAddress Ip { get; set; }

        /// <summary>
        /// 服务所在网卡
        /// </summary>
        public NetworkInterface NetworkInterface { get; set; }

        public void Start()
        {
            // Ip and NetworkInterface must be set before Start; the mask is taken from the
            // interface's unicast entry that matches Ip.
            var mask = NetworkInterface?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(u => u.Address.Equals(Ip))?.IPv4Mask;
            _mask = ToUInt(mask == null || mask.Equals(IPAddress.Any) ? IPAddress.Parse("255.255.255.0") : mask);
            _network = ToUInt(Ip) & _mask;

            _udpClient = new UdpClient(new IPEndPoint(Ip, ServerPort)) { EnableBroadcast = true };
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // The token is captured before the task starts, so Stop's Cancel reaches this loop
            // even if _cts is later replaced.
            Task.Run(() => ReceiveLoop(token));
        }

        public void Stop()
        {
            _cts?.Cancel();
            _udpClient?.Close();
            _udpClient = null;
        }

        private async Task ReceiveLoop(CancellationToken token)
        {
            // The local copy keeps the loop from reading the field after Stop sets it to null;
            // closing the socket ends the pending receive instead.
            var client = _udpClient;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var received = await client.ReceiveAsync(token);
                    var reply = HandlePacket(received.Buffer);
                    if (reply == null)
                        continue;
                    // 客户端还没有地址时（源为0.0.0.0）只能广播应答
                    var target = received.RemoteEndPoint.Address.Equals(IPAddress.Any)
                        ? new IPEndPoint(IPAddress.Broadcast, ClientPort)
                        : received.RemoteEndPoint;
                    await client.SendAsync(reply, reply.Length, target);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation or a closed socket after Stop ends the loop.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged and the loop goes on receiving.
                    NLogHelper.LogError(LogModuleType.Device, $"dhcp {Ip} receive error", ex);
                }
            }
        }

        /// <summary>
        /// Returns the reply datagram, or null when nothing should be sent; short packets,
        /// non-requests and packets without the cookie are dropped.
        /// </summary>
        private byte[] HandlePacket(byte[] packet)
        {
            // BOOTREQUEST, 以太网硬件地址
            if (packet.Length < 240 || packet[0] != 1 || !packet.AsSpan(236, 4).SequenceEqual(MagicCookie))
                return null;
            var options = ReadOptions(packet);
            // Option 53 carries the message type and must be exactly one byte long.
            if (!options.TryGetValue(53, out var type) || type.Length != 1)
                return null;
            // The length comes from hlen at byte 2 and is capped at the 16-byte chaddr field, so
            // an Ethernet client's six bytes become a 17-character key.
            var mac = BitConverter.ToString(packet, 28, Math.Min((int)packet[2], 16));

            lock (_lock)
            {
                switch (type[0])
                {
                    case 1: // DISCOVER
                        // A known client is offered its current lease again, and a new one gets
                        // the lowest free host; an OFFER reserves nothing, and a full pool means
                        // no reply.
                        var offer = _leases.TryGetValue(mac, out var leased) ? leased : NextFreeAddress();
                        return offer == null ? null : BuildReply(packet, 2, offer);
                    case 3: // REQUEST
                        // Option 50 is used when present; a renewing client that omits it is
                        // judged by ciaddr at offset 12.
                        var requested = options.TryGetValue(50, out var req) && req.Length == 4
                            ? new IPAddress(req)
                            : new IPAddress(packet.AsSpan(12, 4));
                        if (IsAssignable(mac, requested))
                        {
                            // Only an accepted REQUEST creates or changes a lease.
                            _leases[mac] = requested;
                            NLogHelper.LogInfo(LogModuleType.Device, $"dhcp {Ip} ack {mac} {requested}");
                            return BuildReply(packet, 5, requested);
                        }
                        // A rejected request gets a NAK (type 6) with yiaddr 0.0.0.0.
                        return BuildReply(packet, 6, IPAddress.Any);
                    case 7: // RELEASE
                        _leases.Remove(mac);
                        return null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Accepts an address only if it lies inside the served subnet, is not the network,
        /// broadcast or server address, and is not leased to a different MAC; the client's own
        /// lease passes.
        /// </summary>
        private bool IsAssignable(string mac, IPAddress address)
        {
            var value = ToUInt(address);
            if ((value & _mask) != _network || !IsHostAddress(value))
                return false;
            return !_leases.Any(l => l.Value.Equals(address) && l.Key != mac);
        }

        private bool IsHostAddress(uint value)
        {
            var host = value & ~_mask;
            // With a /24 mask, host 0 and host 255 fail, as does the server's own address.
            return host != 0 && host != ~_mask && value != ToUInt(Ip);
        }

        private IPAddress NextFreeAddress()
        {
            var used = new HashSet<uint>(_leases.Values.Select(ToUInt));
            // ~_mask is the broadcast host number, so a /24 scan tries hosts 1 to 254 in order; if
            // the server holds host 1, the first new client gets host 2.
            for (uint host = 1; host < ~_mask; host++)
            {
                var value = _network | host;
                if (IsHostAddress(value) && !used.Contains(value))
                    return FromUInt(value);
            }
            return null;
        }

        /// <summary>
        /// Builds a fixed 300-byte BOOTREPLY that copies xid, flags, giaddr and chaddr from the
        /// request, so the client can match the reply to its request.
        /// </summary>
        private byte[] BuildReply(byte[] request, byte messageType, IPAddress yourAddress)
        {
            var reply = new byte[300];
            reply[0] = 2; // BOOTREPLY
            Array.Copy(request, 1, reply, 1, 3); // htype, hlen, hops
            Array.Copy(request, 4, reply, 4, 4); // xid
            Array.Copy(request, 10, reply, 10, 2); // flags
            // yiaddr receives the assigned address and siaddr the server's own address.
            Array.Copy(yourAddress.GetAddressBytes(), 0, reply, 16, 4);
            Array.Copy(Ip.GetAddressBytes(), 0, reply, 20, 4);
            Array.Copy(request, 24, reply, 24, 4); // giaddr
            Array.Copy(request, 28, reply, 28, 16); // chaddr
            Array.Copy(MagicCookie, 0, reply, 236, 4);
            var i = 240;
            // Options follow the cookie: message type, then server identifier, then for OFFER and
            // ACK the lease time and mask, then the end byte. An ACK uses bytes 240 to 261 and a
            // NAK bytes 240 to 249; the rest is zero padding.
            reply[i++] = 53; reply[i++] = 1; reply[i++] = messageType;
            reply[i++] = 54; reply[i++] = 4; Array.Copy(Ip.GetAddressBytes(), 0, reply, i, 4); i += 4;
            if (messageType != 6)
            {
                reply[i++] = 51; reply[i++] = 4; WriteUInt(reply, i, LeaseSeconds); i += 4;
                reply[i++] = 1; reply[i++] = 4; WriteUInt(reply, i, _mask); i += 4;
            }
            reply[i] = 255;
            return reply;
        }

        private static Dictionary<byte, byte[]> ReadOptions(byte[] packet)
        {
            var options = new Dictionary<byte, byte[]>();
            var i = 240;
            // Walks code/length/value triples from offset 240 until the end byte or the end of the
            // buffer; pad bytes (0) carry no length.
            while (i < packet.Length && packet[i] != 255)
            {
                var code = packet[i++];
                if (code == 0)
                    continue;
                // A truncated option stops parsing but keeps what was read; a repeated code keeps
                // its last value.
                if (i >= packet.Length || i + 1 + packet[i] > packet.Length)
                    break;
                var length = packet[i++];
                options[code] = packet.AsSpan(i, length).ToArray();
                i += length;
            }
            return options;
        }

        private static uint ToUInt(IPAddress address)
        {
            var b = address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static IPAddress FromUInt(uint value)
        {
            var b = new byte[4];
            WriteUInt(b, 0, value);
            return new IPAddress(b);
        }

        /// <summary>
        /// Writes the most significant byte first, which mirrors ToUInt.
        /// </summary>
        private static void WriteUInt(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
