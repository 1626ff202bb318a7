// Stand-in for the LED display terminal (a device, not rebuilt): its WebSocket channel. Clients send
// {"topic":"subscriptions_topic","data":{...topics...,sticky}} / "unsubscriptions_topic"; the terminal
// pushes {"topic":"<topic>","data":{...}} for subscribed topics, and on a sticky subscription first
// sends the latest message it has for the topic.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

internal sealed class PushChannel : IDisposable
{
    public const string SubscribeTopic = "subscriptions_topic";
    public const string UnsubscribeTopic = "unsubscriptions_topic";

    private sealed class Session(WebSocket socket)
    {
        public WebSocket Socket { get; } = socket;
        public HashSet<string> Topics { get; } = new(StringComparer.Ordinal);
        public SemaphoreSlim SendLock { get; } = new(1, 1);
    }

    private readonly TerminalServer _server;
    private readonly List<Session> _sessions = new();
    private readonly Dictionary<string, string> _latest = new(StringComparer.Ordinal);
    private readonly Timer _monitorTimer;

    public PushChannel(TerminalServer server, TimeSpan monitorInterval)
    {
        _server = server;
        _monitorTimer = new Timer(_ => PushMonitorReadings(), null, monitorInterval, monitorInterval);
    }

    public int SessionCount
    {
        get { lock (_sessions) return _sessions.Count; }
    }

    /// <summary>Topics any open session is subscribed to.</summary>
    public IReadOnlyCollection<string> SubscribedTopics
    {
        get { lock (_sessions) return _sessions.SelectMany(s => s.Topics).Distinct().ToList(); }
    }

    /// <summary>Completes the upgrade handshake on an HTTP connection and serves the session until it closes.</summary>
    public async Task RunAsync(Stream stream, HttpRequest request, CancellationToken ct)
    {
        string accept = Convert.ToBase64String(SHA1.HashData(
            Encoding.ASCII.GetBytes(request.Header("Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        string head = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                      "Sec-WebSocket-Accept: " + accept + "\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head), ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);

        using var socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions
        {
            IsServer = true,
            KeepAliveInterval = TimeSpan.FromSeconds(30),
        });
        var session = new Session(socket);
        lock (_sessions) _sessions.Add(session);
        _server.State.AddLog("websocket session opened");
        try
        {
            var buffer = new byte[8192];
            while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, ct).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", ct).ConfigureAwait(false);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                await HandleClientMessageAsync(session, Encoding.UTF8.GetString(message.ToArray()), ct).ConfigureAwait(false);
            }
        }
        catch (Exception) when (ct.IsCancellationRequested || socket.State != WebSocketState.Open) { }
        catch (WebSocketException) { }
        finally
        {
            lock (_sessions) _sessions.Remove(session);
        }
    }

    private async Task HandleClientMessageAsync(Session session, string text, CancellationToken ct)
    {
        JsonNode? message;
        try { message = JsonNode.Parse(text); }
        catch (Exception) { return; }
        string topic = message?["topic"]?.ToString() ?? "";
        JsonNode? data = message?["data"];
        var (topics, sticky) = ReadSubscription(data);
        if (topic == SubscribeTopic)
        {
            lock (_sessions) session.Topics.UnionWith(topics);
            _server.State.AddLog("websocket subscribe: " + string.Join(",", topics));
            foreach (var t in topics)
            {
                string? current = CurrentMessage(t, sticky);
                if (current != null) await SendAsync(session, current, ct).ConfigureAwait(false);
            }
        }
        else if (topic == UnsubscribeTopic)
        {
            lock (_sessions) session.Topics.ExceptWith(topics);
            _server.State.AddLog("websocket unsubscribe: " + string.Join(",", topics));
        }
    }

    /// <summary>
    /// The topic list is the data itself when it is an array, otherwise the first array of strings
    /// in the data object; the sticky flag is the first boolean there.
    /// </summary>
    private static (List<string> Topics, bool Sticky) ReadSubscription(JsonNode? data)
    {
        var topics = new List<string>();
        bool sticky = false;
        if (data is JsonArray direct)
        {
            topics.AddRange(direct.Select(n => n?.ToString() ?? "").Where(s => s.Length > 0));
        }
        else if (data is JsonObject obj)
        {
            foreach (var (_, value) in obj)
            {
                if (value is JsonArray arr && topics.Count == 0)
                    topics.AddRange(arr.Select(n => n?.ToString() ?? "").Where(s => s.Length > 0));
                else if (value is JsonValue v && v.TryGetValue<bool>(out bool b))
                    sticky = b;
            }
        }
        return (topics, sticky);
    }

    /// <summary>Monitor topics are read live; any other topic answers a sticky subscription with its last push.</summary>
    private string? CurrentMessage(string topic, bool sticky)
    {
        var live = MonitorReading(topic);
        if (live != null) return Envelope(topic, live);
        if (!sticky) return null;
        lock (_latest) return _latest.TryGetValue(topic, out var last) ? last : null;
    }

    private JsonObject? MonitorReading(string topic)
    {
        var s = _server.State;
        bool screenOn = (s.GetSetting("/terminal/core/v1/screen/power/display/control")?["state"]?.GetValue<int>() ?? 0) != 3;
        double ratio = GatewayApi.Num(s.GetSetting("/terminal/core/v1/brightness"), "ratio") ?? 0;
        switch (topic)
        {
            case "monitor_cpu_temperature":
                // A lit screen at higher brightness runs warmer.
                float temperature = (float)Math.Round(35 + (screenOn ? ratio * 0.2 : 0), 1);
                return new JsonObject
                {
                    ["isAbnormality"] = temperature > 85,
                    ["range"] = new JsonObject { ["first"] = 0, ["last"] = 85 },
                    ["value"] = temperature,
                };
            case "monitor_memory_info":
                long total = 2L * 1024 * 1024 * 1024;
                long used = 256L * 1024 * 1024 + s.FilePaths.Sum(p => (long)(s.GetFile(p)?.Length ?? 0));
                return new JsonObject
                {
                    ["isAbnormality"] = false,
                    ["value"] = new JsonObject
                    {
                        ["availableMemory"] = total - used, ["realTotalMemory"] = total, ["totalMemory"] = total,
                        ["totalMemoryFormat"] = 2, ["value"] = Math.Round(100.0 * used / total, 1),
                    },
                };
            default:
                return null;
        }
    }

    private void PushMonitorReadings()
    {
        foreach (var topic in new[] { "monitor_cpu_temperature", "monitor_memory_info" })
        {
            var reading = MonitorReading(topic);
            if (reading != null) Publish(topic, reading);
        }
    }

    private string Envelope(string topic, JsonNode? data) =>
        new JsonObject { ["topic"] = topic, ["sn"] = _server.State.Sn, ["data"] = data?.DeepClone() }.ToJsonString(GatewayApi.Plain);

    /// <summary>Pushes a message to every session subscribed to the topic and keeps it for sticky subscribers.</summary>
    public int Publish(string topic, JsonNode? data)
    {
        string text = Envelope(topic, data);
        lock (_latest) _latest[topic] = text;
        List<Session> targets;
        lock (_sessions) targets = _sessions.Where(s => s.Topics.Contains(topic)).ToList();
        foreach (var session in targets) _ = SendAsync(session, text, CancellationToken.None);
        return targets.Count;
    }

    private static async Task SendAsync(Session session, string text, CancellationToken ct)
    {
        await session.SendLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (session.Socket.State == WebSocketState.Open)
                await session.Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, ct).ConfigureAwait(false);
        }
        catch (Exception) { }
        finally
        {
            session.SendLock.Release();
        }
    }

    public void Dispose()
    {
        _monitorTimer.Dispose();
        List<Session> all;
        lock (_sessions) all = _sessions.ToList();
        foreach (var s in all) s.Socket.Abort();
    }
}
