/*
 * Exercises BrireriaWebSocketClient in two cases. In the first, an HttpListener on a free loopback
 * port accepts one WebSocket. In the second, nothing listens on the port. The first test checks
 * that a sent WSMessage is serialized as topic/data JSON, that an incoming frame is passed to
 * OnMessageReceived with the client's sn and the frame's topic, and that the status callback
 * reports Connected and then Closed. The second checks that AutoConnectAsync gives up after its
 * attempt limit and leaves the client neither connected nor in the Connecting state.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Tests.Network;

public class WebSocketClientTests
{
    [Fact]
    public async Task Client_ConnectsSendsAndRoutesReceivedMessagesByTopic()
    {
        // Binding a TcpListener to port 0 and stopping it yields a free port number, which the
        // HttpListener prefix then needs spelled out.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var serverGot = new TaskCompletionSource<string>();
        // The server side receives one message, records it, and sends one topic frame. It then
        // blocks on another receive, which keeps the socket open until the client closes it.
        _ = Task.Run(async () =>
        {
            var ws = (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[4096];
            var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
            serverGot.TrySetResult(Encoding.UTF8.GetString(buffer, 0, r.Count));
            await ws.SendAsync(Encoding.UTF8.GetBytes("{\"topic\":\"play_event\",\"data\":{\"id\":\"7\"}}"), WebSocketMessageType.Text, true, CancellationToken.None);
            await ws.ReceiveAsync(buffer, CancellationToken.None);
        });

        var received = new TaskCompletionSource<(string sn, string topic, string json)>();
        var statuses = new List<string>();
        var client = new BrireriaWebSocketClient("SN-WS", $"ws://127.0.0.1:{port}", 1)
        {
            OnMessageReceived = (sn, topic, data) => received.TrySetResult((sn, topic, Encoding.UTF8.GetString(data.Span))),
            ConnectionStatusChanged = (c, s) => { lock (statuses) statuses.Add(s); },
        };
        try
        {
            // The argument 3 caps the connection attempts, and the first one is expected to
            // succeed, so no reconnect is left pending.
            await client.AutoConnectAsync(3);
            Assert.True(client.IsConnected);
            Assert.False(client.IsTryReConnect);

            await client.SendMessageAsync("subscriptions_topic", new WSMessage<List<string>> { topic = "subscriptions_topic", data = new() { "play_event" } });
            Assert.Equal("{\"topic\":\"subscriptions_topic\",\"data\":[\"play_event\"]}", await serverGot.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            // The handler receives the whole raw frame as data, not only its data field. The topic
            // comes from that frame's "topic".
            Assert.Equal(("SN-WS", "play_event", "{\"topic\":\"play_event\",\"data\":{\"id\":\"7\"}}"), await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            await client.CloseAsync();
            // The list holds exactly these two entries, so the close produced a single Closed
            // status and no reconnect status.
            Assert.Equal(new[] { "Connected", "Closed" }, statuses);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task Client_GivesUpAfterMaxAttempts_WhenNothingListens()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var client = new BrireriaWebSocketClient("SN-WS2", $"ws://127.0.0.1:{port}", 0);

        // This call is not awaited yet, so WaitForInFlightConnectAsync can watch the running
        // attempts. It returns false when they end without a connection, and it must do so within
        // 5 seconds.
        var connecting = client.AutoConnectAsync(2);
        Assert.False(await client.WaitForInFlightConnectAsync(TimeSpan.FromSeconds(5)));
        await connecting;
        Assert.False(client.IsConnected);
        Assert.NotEqual(WebSocketState.Connecting, client.State);
    }
}
