/*
 * Runs NetHttpClient against a throwaway HttpListener on a free loopback port and checks how
 * results are returned. JSON must parse with status 200, and headers and query values must reach
 * the server. A POST body must be sent as JSON, and a 404 must come back with its body as Message.
 * Refused or stalled connections must become NetworkErrorCode and TimeoutCode instead of
 * exceptions.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brireria.Base.Network.Http;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Tests.Network;

public class HttpClientTests
{
    public class Brightness
    {
        public int Value { get; set; }
        public string? Mode { get; set; }
    }

    /// <summary>
    /// Local HTTP server: GET /brightness returns JSON, POST /echo returns the body with the query,
    /// anything else 404.
    /// </summary>
    private static (HttpListener listener, string baseUrl) StartServer()
    {
        // Binding to port 0 gets a port from the OS, which is then released so HttpListener can
        // take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var baseUrl = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        // The loop serves requests until Stop makes GetContextAsync throw, which ends the
        // background task.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = await reader.ReadToEndAsync();
                var path = context.Request.Url!.AbsolutePath;
                string reply;
                if (path == "/brightness" && context.Request.HttpMethod == "GET")
                    reply = "{\"Value\":80,\"Mode\":\"" + context.Request.Headers["token"] + "\"}";
                else if (path == "/echo" && context.Request.HttpMethod == "POST")
                    reply = "{\"Value\":" + context.Request.QueryString["v"] + ",\"Mode\":" + System.Text.Json.JsonSerializer.Serialize(body) + "}";
                else
                {
                    context.Response.StatusCode = 404;
                    reply = "not found";
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return (listener, baseUrl);
    }

    [Fact]
    public async Task NetHttpClient_GetsAndPostsJson_AndReportsHttpErrors()
    {
        var (listener, baseUrl) = StartServer();
        try
        {
            IHttpClient client = new NetHttpClient(new HttpClient());

            // The dictionary given to Get arrives as the token header, which the server echoes
            // back as Mode "abc".
            var get = await client.Get<Brightness>(baseUrl + "brightness", new Dictionary<string, string> { { "token", "abc" } });
            Assert.Equal((200, true, 80, "abc"), (get.Code, get.IsSuccess, get.Data.Value, get.Data.Mode));

            // Here the dictionary arrives as query v=7, and the anonymous object is sent as the
            // body {"brightness":50}.
            var post = await client.Post<Brightness>(baseUrl + "echo", null, new Dictionary<string, string> { { "v", "7" } }, new { brightness = 50 });
            Assert.Equal((7, "{\"brightness\":50}"), (post.Data.Value, post.Data.Mode));

            var callback = new TaskCompletionSource<HttpResponseData<Brightness>>();
            // The callback form returns its result through the delegate, so it is awaited with a
            // 5-second cap.
            client.GetAsync<Brightness>(baseUrl + "missing", null, null, null, r => callback.TrySetResult(r));
            var missing = await callback.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((404, false, "not found"), (missing.Code, missing.IsSuccess, missing.Message));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task NetHttpClient_ReturnsNetworkErrorAndTimeoutCodes_InsteadOfThrowing()
    {
        // The listener is started but never accepts, so the connection waits with no reply until
        // the 300 ms timeout ends the request.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        var client = new NetHttpClient(new HttpClient());

        // accepted but never answered: the per-request timeout ends it
        var timedOut = await client.Get<string>($"http://127.0.0.1:{port}/", timeout: TimeSpan.FromMilliseconds(300));
        Assert.Equal(HttpResponseData<string>.TimeoutCode, timedOut.Code);

        // Once the listener stops, nothing listens, so the connection is refused and reported as
        // NetworkErrorCode.
        probe.Stop();
        var refused = await client.Get<string>($"http://127.0.0.1:{port}/");
        Assert.Equal(HttpResponseData<string>.NetworkErrorCode, refused.Code);
        Assert.False(refused.IsSuccess);
    }
}
