/*
 * Checks how a URL reaches a running copy through a shared port file. A second
 * SingleInstanceManager must pass the URL to the one whose StartServer is running, and must report
 * false when no copy runs, whether the port file is missing or names a port nothing listens on.
 */
using global::Main;

namespace Brireria.Tests.Main;

/// <summary>
/// Hand-off of a start URL to the running copy (no WPF).
/// </summary>
public class SingleInstanceManagerTests
{
    [Fact]
    public async Task UrlIsHandedToTheRunningCopy()
    {
        var portFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".port");
        // Both managers share one port file, which tells the second manager where to send.
        var running = new SingleInstanceManager(portFile);
        var received = new TaskCompletionSource<string>();
        running.OnShortUrlReceived += url => received.TrySetResult(url);
        running.StartServer();

        // The escaped %2B must arrive unchanged, so the URL is passed through without decoding.
        const string link = "viplex://login?token=a%2Bb&key=k";
        Assert.True(new SingleInstanceManager(portFile).HasRunningInstanceAndSendUrl(link));
        Assert.Equal(link, await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void NoRunningCopyWhenNothingListensOnTheRecordedPort()
    {
        var portFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".port");
        Assert.False(new SingleInstanceManager(portFile).HasRunningInstanceAndSendUrl("viplex://login?token=t"));

        // Binding to port 0 and stopping at once yields a port the OS just released, most likely
        // with nothing listening on it.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        File.WriteAllText(portFile, port.ToString());
        Assert.False(new SingleInstanceManager(portFile).HasRunningInstanceAndSendUrl("viplex://login?token=t"));
    }
}
