/*
 * Runs DhcpServer on loopback and exchanges DHCP packets with it from a UDP client. A first client
 * is offered and acknowledged the first free host address. A second client that requests the same
 * address is refused, and its own discover then gets the next address.
 */
using System.Net;
using System.Net.Sockets;
using Brireria.Base.Network.Dhcp;

namespace Brireria.Tests.Network;

public class DhcpTests
{
    /// <summary>
    /// Builds a minimal BOOTP request: op 1, Ethernet hardware with a 6-byte address, and the mac
    /// byte placed in both xid and chaddr so each client differs. The DHCP magic cookie follows,
    /// then option 53 with the message type, an optional option 50 for the requested address, and
    /// the end option.
    /// </summary>
    private static byte[] DhcpRequest(byte type, byte mac, IPAddress? requested = null)
    {
        var packet = new List<byte>(new byte[240]);
        packet[0] = 1; packet[1] = 1; packet[2] = 6;
        packet[4] = 0x12; packet[7] = mac; // xid
        packet[28] = 0x02; packet[33] = mac; // chaddr
        packet[236] = 99; packet[237] = 130; packet[238] = 83; packet[239] = 99;
        packet.AddRange(new byte[] { 53, 1, type });
        if (requested != null)
        {
            packet.AddRange(new byte[] { 50, 4 });
            packet.AddRange(requested.GetAddressBytes());
        }
        packet.Add(255);
        return packet.ToArray();
    }

    private static async Task<(byte type, IPAddress yours, byte[] raw)> Exchange(UdpClient client, byte[] request)
    {
        await client.SendAsync(request, new IPEndPoint(IPAddress.Loopback, 67));
        var reply = (await client.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5))).Buffer;
        Assert.Equal(2, reply[0]);
        Assert.Equal(request.AsSpan(4, 4).ToArray(), reply.AsSpan(4, 4).ToArray());
        // With option 53 placed first after the cookie, its value sits at offset 242. Bytes 16 to
        // 19 are yiaddr, the address given to the client.
        return (reply[242], new IPAddress(reply.AsSpan(16, 4)), reply);
    }

    [Fact]
    public async Task DhcpServer_OffersAndAcksAnAddressInItsSubnet_AndNaksATakenOne()
    {
        var server = new DhcpServer { Ip = IPAddress.Loopback };
        server.Start();
        try
        {
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

            var offer = await Exchange(client, DhcpRequest(1, 0xA1));
            Assert.Equal(2, offer.type);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), offer.yours); // .0 network, .1 the server itself
            Assert.Equal(new byte[] { 1, 4, 255, 255, 255, 0 }, offer.raw.AsSpan(255, 6).ToArray()); // subnet mask option

            var ack = await Exchange(client, DhcpRequest(3, 0xA1, offer.yours));
            Assert.Equal((5, offer.yours), (ack.type, ack.yours));

            // Client 0xB2 asks for the address already acknowledged to 0xA1 and must get a NAK,
            // type 6.
            var nak = await Exchange(client, DhcpRequest(3, 0xB2, offer.yours));
            Assert.Equal(6, nak.type);
            var second = await Exchange(client, DhcpRequest(1, 0xB2));
            Assert.Equal(IPAddress.Parse("127.0.0.3"), second.yours);
        }
        finally
        {
            // The server is stopped in finally so port 67 is released even when an assertion
            // fails.
            server.Stop();
        }
    }
}
