/*
 * Checks that NetUdpClient, started on a free port, sends the converter's search packet to each
 * listed IP at the given port and reports the replies through its two callbacks. A loopback
 * UdpClient acts as the terminal. It reads the request and then sends three replies, and only the
 * one that is long enough and carries an sn may reach the found callback. Replies are handled away
 * from the test's await, so the test waits on TaskCompletionSources that the callbacks set. The
 * client is closed in finally.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Brireria.Base.Network;

namespace Brireria.Tests.Network;

public class UdpTests
{
    /// <summary>
    /// Search packets of the test: the request is a fixed 24-byte header, a reply carries "sn":"..." in JSON.
    /// </summary>
    private sealed class JsonSnConvert : IUdpPackageConvert
    {
        public byte[] OnCreatePackage(byte[] buffer = null, int offset = 0, int count = 0) => Encoding.ASCII.GetBytes("SEARCH-REQUEST-HEADER-24");

        public string OnParsePackage(byte[] buffer) => Regex.Match(Encoding.UTF8.GetString(buffer), "\"sn\":\"([^\"]+)\"").Groups[1].Value;
    }

    [Fact]
    public async Task NetUdpClient_SendsSearchToIps_AndReportsRepliesWithSn()
    {
        // found is locked in the callback and compared only after the waits and the delay below.
        var found = new List<(string sn, string host)>();
        var queued = new TaskCompletionSource<(string sn, DateTime at)>();
        var foundSecond = new TaskCompletionSource();
        var client = new NetUdpClient(new JsonSnConvert(), 0,
            (sn, host) => { lock (found) found.Add((sn, host)); if (sn == "SN-2") foundSecond.TrySetResult(); },
            (sn, host, at) => queued.TrySetResult((sn, at)));
        // Port 0 lets the client take any free port. The returned number is the target the
        // terminal replies to.
        var port = client.Start(0);
        try
        {
            Assert.NotEqual(0, port);
            using var terminal = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var terminalPort = ((IPEndPoint)terminal.Client.LocalEndPoint!).Port;

            client.SearchSingleIPs(new List<string> { "127.0.0.1" }, terminalPort);
            var request = await terminal.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("SEARCH-REQUEST-HEADER-24", Encoding.ASCII.GetString(request.Buffer));

            var target = new IPEndPoint(IPAddress.Loopback, port);
            await terminal.SendAsync(Encoding.UTF8.GetBytes("{\"sn\":\"SHORT\"}"), target); // under 24 bytes: dropped
            // This reply is long enough but has no sn, so parsing gives an empty string. The final
            // assertion shows that it never reaches found.
            await terminal.SendAsync(Encoding.UTF8.GetBytes("{\"type\":\"no serial here at all\"}"), target);
            await terminal.SendAsync(Encoding.UTF8.GetBytes("{\"model\":\"T1\",\"sn\":\"SN-2\",\"port\":1}"), target);

            await foundSecond.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("SN-2", (await queued.Task.WaitAsync(TimeSpan.FromSeconds(5))).sn);
            // Gives any later callback time to arrive, so that a stray report from the first two
            // replies would still fail the comparison below.
            await Task.Delay(200);
            Assert.Equal(new[] { ("SN-2", "127.0.0.1") }, found);
        }
        finally
        {
            client.Close();
        }
    }
}
