/*
 * Tests the TCP layer from both ends over loopback sockets. TcpServer must rebuild length-prefixed
 * text frames that arrive one byte at a time, drop zero-length frames, close clients on Stop and
 * report disconnects again after a restart. The session managers connect to a test listener that
 * plays the terminal and answers with RequestQueue.BuildFrame. Those tests check the type, command
 * and JSON body of each request, the success and error callbacks, and that closing the connection
 * fails the pending request and removes the queue.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BaseComponent.Services.NetworkServices;
using Brireria.Base.Network;
using Brireria.Base.Network.Tcp;

namespace Brireria.Tests.Network;

public class TcpTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task TcpServer_ReassemblesFramesSplitAcrossReceives_AndSkipsEmptyFrames()
    {
        var port = FreePort();
        var received = new List<string>();
        var disconnected = new TaskCompletionSource();
        // The lock is needed because the server invokes the callback on its own thread while the
        // test later reads the list.
        using var server = new TcpServer("127.0.0.1", port, (ip, text) => { lock (received) received.Add(ip + "|" + text); },
            onClientDisconnected: () => disconnected.TrySetResult());
        server.Start();

        using (var client = new TcpClient())
        {
            await client.ConnectAsync(IPAddress.Loopback, port);
            var stream = client.GetStream();
            var body = Encoding.UTF8.GetBytes("亮度=80");
            // Each frame starts with a two-byte length, low byte first. The first frame is empty.
            // "亮度=80" is 9 UTF-8 bytes, giving a header of 9, 0, and "ok" gets 2, 0.
            var frame = new byte[] { 0, 0 } // zero length: dropped
                .Concat(new[] { (byte)body.Length, (byte)0 }).Concat(body)
                .Concat(new byte[] { 2, 0 }).Concat("ok"u8.ToArray()).ToArray();
            // one byte at a time: header and multi-byte characters are cut between receives
            foreach (var b in frame)
            {
                // Each byte goes out in its own write, with a short pause, so it most likely
                // arrives in a separate receive.
                await stream.WriteAsync(new[] { b });
                await stream.FlushAsync();
                await Task.Delay(2);
            }
            // The pause gives the server time to handle the last frame before the client closes.
            await Task.Delay(200);
        }

        // The disconnect callback confirms the server has finished with the connection before the
        // list is checked.
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(new[] { "127.0.0.1|亮度=80", "127.0.0.1|ok" }, received);
    }

    [Fact]
    public async Task TcpServer_StopClosesTheIdleClient_AndARestartReportsDisconnectsAgain()
    {
        var port = FreePort();
        var connects = 0;
        var disconnected = new TaskCompletionSource();
        using var server = new TcpServer("127.0.0.1", port, (ip, text) => { },
            onClientConnected: () => Interlocked.Increment(ref connects),
            onClientDisconnected: () => { if (Volatile.Read(ref connects) == 2) disconnected.TrySetResult(); });
        server.Start();

        using (var idle = new TcpClient())
        {
            await idle.ConnectAsync(IPAddress.Loopback, port);
            while (Volatile.Read(ref connects) == 0) await Task.Delay(10);
            server.Stop();
            // the server side closes the connection, so the client reads its end
            Assert.Equal(0, await idle.GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
        }

        await Task.Delay(200);
        server.Start();
        using (var client = new TcpClient())
        {
            await client.ConnectAsync(IPAddress.Loopback, port);
        }
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Terminal side: answers each request frame with the given JSON, echoing the sequence number.
    /// </summary>
    private static async Task<(short type, short command, string body)> AnswerOne(NetworkStream stream, string replyJson)
    {
        // In the header, bytes 4 to 7 hold the sequence number, 8 to 9 the type, 10 to 11 the
        // command, and 16 to 19 the body length.
        var header = new byte[RequestQueue.HeaderSize];
        await stream.ReadExactlyAsync(header);
        var body = new byte[BitConverter.ToInt32(header, 16)];
        await stream.ReadExactlyAsync(body);
        // The reply reuses the request's sequence number, type and command, which is how it is
        // matched to the waiting request.
        var reply = RequestQueue.BuildFrame(BitConverter.ToInt32(header, 4), BitConverter.ToInt16(header, 8),
            BitConverter.ToInt16(header, 10), 0, 0, Encoding.UTF8.GetBytes(replyJson));
        await stream.WriteAsync(reply);
        return (BitConverter.ToInt16(header, 8), BitConverter.ToInt16(header, 10), Encoding.UTF8.GetString(body));
    }

    [Fact]
    public async Task SessionManager_ConnectsAndExchangesRequests_ThenReportsDisconnect()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // TcpManager.Instance is shared, so the serial includes the port and both callbacks ignore
        // other serials.
        var manager = TcpManager.Instance.MainBusinessSessionManager;
        var sn = "TCP-" + port;
        var connected = new TaskCompletionSource();
        var disconnected = new TaskCompletionSource();
        manager.DidConnected = (s, _) => { if (s == sn) connected.TrySetResult(); };
        manager.DidDisconnected = (s, _) => { if (s == sn) disconnected.TrySetResult(); };

        // The call is not awaited, so the listener can accept the connection while ConnectAsync
        // runs.
        _ = manager.ConnectAsync(sn, new ConnectionInfo("127.0.0.1", port, null), false);
        using var terminal = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        var queue = manager.GetRequestQueue(sn);
        Assert.NotNull(queue);
        var stream = terminal.GetStream();

        var success = new TaskCompletionSource<object>();
        queue.Add(new ObjectRequest<Dictionary<string, string>, Dictionary<string, string>>(2, 5, 1, 0,
            new Dictionary<string, string> { { "url", "/cache/a.bin" } }, (o, c) => success.TrySetResult(o), (d, c) => success.TrySetException(new Exception(d.Message))));
        var sent = await AnswerOne(stream, "{\"errorCode\":0,\"data\":{\"md5\":\"abc\"}}");
        // The request's first two arguments, 2 and 5, must appear as type and command, with the
        // dictionary sent as its JSON body.
        Assert.Equal((2, 5, "{\"url\":\"/cache/a.bin\"}"), (sent.type, sent.command, sent.body));
        var data = Assert.IsType<Dictionary<string, string>>(await success.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal("abc", data["md5"]);

        var failure = new TaskCompletionSource<(string, int)>();
        queue.Add(new ObjectRequest<object, object>(12, 19, 0, 0, null, (o, c) => failure.TrySetResult(("ok", c)), (d, c) => failure.TrySetResult((d.errorDiscription, c))));
        await AnswerOne(stream, "{\"errorCode\":16,\"errorDiscription\":\"busy\"}");
        // A non-zero errorCode goes to the failure callback, which returns errorDiscription and
        // the code: "busy" and 16.
        Assert.Equal(("busy", 16), await failure.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        // a request still waiting when the terminal closes fails as a broken connection
        var broken = new TaskCompletionSource<int>();
        queue.Add(new ObjectRequest<object, object>(2, 3, 0, 0, null, (o, c) => broken.TrySetResult(-1), (d, c) => broken.TrySetResult(c)));
        terminal.Close();
        // This request has no answer when the terminal closes, so it fails with the ConnectBroken
        // code.
        Assert.Equal((int)ErrorResult.ErrorType.ConnectBroken, await broken.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // After the disconnect the manager no longer holds a queue for the serial.
        Assert.Null(manager.GetRequestQueue(sn));
        listener.Stop();
    }

    [Fact]
    public async Task SessionManager_ReportsErrorWhenNothingListens()
    {
        var manager = TcpManager.Instance.SyssetSessionManager;
        var port = FreePort();
        var sn = "TCP-refused-" + port;
        var error = new TaskCompletionSource<DetailDescription>();
        manager.DidError = (s, _, d) => { if (s == sn) error.TrySetResult(d); };

        // Unlike the earlier connect, this one is awaited. The refused connection must raise
        // DidError with a non-empty Message and leave no queue behind.
        await manager.ConnectAsync(sn, new ConnectionInfo("127.0.0.1", port, null), false);

        Assert.False(string.IsNullOrEmpty((await error.Task.WaitAsync(TimeSpan.FromSeconds(5))).Message));
        Assert.Null(manager.GetRequestQueue(sn));
    }
}
