// Stand-in for the LED display terminal (a device, not rebuilt). Listens on 127.0.0.1 only:
// the gateway port (HTTPS with a self-signed certificate made at start; plain HTTP is accepted on the
// same port), the WebSocket port, the UDP search port, the two TCP ports discovery announces and the
// traffic-protocol UDP port.
// Tests start it in-process: new TerminalServer().Start(16674) ... Stop().
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

public sealed class TerminalServer : IDisposable
{
    /// <summary>Gateway port the device code requires (DeviceModelExtension.IsSupport, DeviceUdpValidator).</summary>
    public const int DefaultHttpsPort = 16674;
    /// <summary>WebSocket port the device code falls back to (WebSocketManager).</summary>
    public const int DefaultWebSocketPort = 16675;
    /// <summary>Port the device code sends its UDP search to (DeviceDiscovery.TERMINAL_LISTEN_PORT).</summary>
    public const int DefaultDiscoveryPort = 16601;
    /// <summary>API-service port the OTA code calls directly (ApiServiceOtaUpgradeRepository).</summary>
    public const int DefaultApiServicePort = 16673;
    /// <summary>Main-business TCP port the device code falls back to (TcpConnectManager).</summary>
    public const int DefaultTcpPort = 16606;
    public const int DefaultSyssetTcpPort = 16605;
    /// <summary>Traffic-protocol UDP port the device code sends straight to (DeviceModel.TrafficPort, JtUdpProtocolUtils).</summary>
    public const int DefaultTrafficPort = 5000;

    private readonly List<TcpListener> _listeners = new();
    private readonly List<Task> _loops = new();
    private CancellationTokenSource _cts = new();
    private X509Certificate2? _certificate;
    private DiscoveryResponder? _discovery;
    private PushChannel? _push;
    private GatewayApi? _api;
    private TrafficChannel? _traffic;
    private int _tcpConnections;

    public TerminalState State { get; } = new();
    internal RealTimeLog RealTimeLog { get; }
    public IPAddress Address { get; } = IPAddress.Loopback;

    /// <summary>Ports actually bound (0 in a request means "pick a free one").</summary>
    public int HttpsPort { get; private set; }
    public int WebSocketPort { get; private set; }
    public int DiscoveryPort { get; private set; }
    public int ApiServicePort { get; private set; }
    public int TcpPort { get; private set; }
    public int SyssetTcpPort { get; private set; }
    /// <summary>0 when the traffic port was not opened (not asked for, or taken by another program).</summary>
    public int TrafficPort { get; private set; }

    /// <summary>How often subscribed monitor topics are pushed.</summary>
    public TimeSpan MonitorPushInterval { get; set; } = TimeSpan.FromSeconds(5);
    /// <summary>When false, gateway calls need no token (login still checks the password).</summary>
    public bool RequireLogin { get; set; } = true;
    /// <summary>Storage size the terminal reports when a publish asks for space.</summary>
    public long StorageBytes { get; set; } = 8L * 1024 * 1024 * 1024;
    /// <summary>Time an upgrade takes from accepted to done.</summary>
    public TimeSpan UpgradeDuration { get; set; } = TimeSpan.FromSeconds(1);

    public bool IsRunning { get; private set; }
    public int WebSocketSessions => _push?.SessionCount ?? 0;
    public IReadOnlyCollection<string> SubscribedTopics => _push?.SubscribedTopics ?? [];
    public int DiscoveryReplies => _discovery?.RepliesSent ?? 0;
    public int TcpConnections => _tcpConnections;
    public string CertificateThumbprint => _certificate?.Thumbprint ?? "";

    public TerminalServer() => RealTimeLog = new RealTimeLog(this);

    /// <summary>Starts with the gateway on <paramref name="httpsPort"/>, WebSocket on the next port and the fixed discovery and traffic ports.</summary>
    public TerminalServer Start(int httpsPort = DefaultHttpsPort) =>
        Start(httpsPort, httpsPort == 0 ? 0 : httpsPort + 1, DefaultDiscoveryPort, DefaultApiServicePort, DefaultTcpPort, DefaultSyssetTcpPort, DefaultTrafficPort);

    /// <summary>Any port given as -1 is not opened; 0 picks a free port. A traffic port another program holds is left unopened (TrafficPort 0).</summary>
    public TerminalServer Start(int httpsPort, int webSocketPort, int discoveryPort, int apiServicePort = -1, int tcpPort = -1, int syssetTcpPort = -1, int trafficPort = -1)
    {
        if (IsRunning) throw new InvalidOperationException("already running");
        _cts = new CancellationTokenSource();
        _certificate = CreateCertificate();
        _api = new GatewayApi(this);
        _push = new PushChannel(this, MonitorPushInterval);

        IsRunning = true;
        try
        {
            HttpsPort = Listen(httpsPort, HandleHttpConnectionAsync);
            WebSocketPort = Listen(webSocketPort, HandleHttpConnectionAsync);
            ApiServicePort = Listen(apiServicePort, HandleHttpConnectionAsync);
            TcpPort = Listen(tcpPort, HoldTcpConnectionAsync);
            SyssetTcpPort = Listen(syssetTcpPort, HoldTcpConnectionAsync);
            if (discoveryPort >= 0)
            {
                _discovery = new DiscoveryResponder(this, Address, discoveryPort);
                DiscoveryPort = _discovery.Port;
            }
            if (trafficPort >= 0)
            {
                try
                {
                    _traffic = new TrafficChannel(Address, trafficPort, _api.Traffic);
                    TrafficPort = _traffic.Port;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    State.AddLog($"traffic port {trafficPort} is taken: traffic commands only through the gateway");
                }
            }
        }
        catch
        {
            // A port already taken leaves nothing half-open.
            Stop();
            throw;
        }
        State.AddLog($"listening https={HttpsPort} ws={WebSocketPort} udp={DiscoveryPort} traffic={TrafficPort}");
        return this;
    }

    public void Stop()
    {
        if (!IsRunning) return;
        IsRunning = false;
        _cts.Cancel();
        foreach (var l in _listeners) l.Stop();
        _listeners.Clear();
        _discovery?.Dispose();
        _discovery = null;
        _traffic?.Dispose();
        _traffic = null;
        TrafficPort = 0;
        RealTimeLog.Stop();
        _push?.Dispose();
        try { Task.WaitAll(_loops.ToArray(), TimeSpan.FromSeconds(2)); } catch (AggregateException) { }
        _loops.Clear();
        _certificate?.Dispose();
    }

    public void Dispose() => Stop();

    /// <summary>Pushes a message on the WebSocket channel; returns how many sessions got it.</summary>
    public int Push(string topic, JsonNode? data) => _push?.Publish(topic, data) ?? 0;

    private int Listen(int port, Func<TcpClient, CancellationToken, Task> handler)
    {
        if (port < 0) return 0;
        var listener = new TcpListener(Address, port);
        listener.Start();
        _listeners.Add(listener);
        var ct = _cts.Token;
        _loops.Add(Task.Run(async () =>
        {
            while (!ct.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(ct).ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try { await handler(client, ct).ConfigureAwait(false); }
                        catch (Exception) { }
                    }
                });
            }
        }));
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>One connection: TLS when the first byte opens a TLS handshake, then HTTP requests until closed.</summary>
    private async Task HandleHttpConnectionAsync(TcpClient client, CancellationToken ct)
    {
        Stream stream = client.GetStream();
        var first = new byte[1];
        if (await client.Client.ReceiveAsync(first, SocketFlags.Peek, ct).ConfigureAwait(false) == 0) return;
        if (first[0] == 0x16)
        {
            var ssl = new SslStream(stream, false);
            await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = _certificate,
                ClientCertificateRequired = false,
            }, ct).ConfigureAwait(false);
            stream = ssl;
        }

        await using (stream)
        {
            var reader = new ByteReader(stream);
            while (!ct.IsCancellationRequested)
            {
                var request = await HttpWire.ReadRequestAsync(reader, stream, ct).ConfigureAwait(false);
                if (request == null) return;
                if (request.Header("Upgrade").Equals("websocket", StringComparison.OrdinalIgnoreCase))
                {
                    await _push!.RunAsync(stream, request, ct).ConfigureAwait(false);
                    return;
                }
                var response = _api!.Handle(request);
                bool keepAlive = !request.Header("Connection").Equals("close", StringComparison.OrdinalIgnoreCase);
                await HttpWire.WriteResponseAsync(stream, response, keepAlive, ct).ConfigureAwait(false);
                if (!keepAlive) return;
            }
        }
    }

    /// <summary>The TCP ports discovery announces accept a connection and keep it open until the peer leaves.</summary>
    private async Task HoldTcpConnectionAsync(TcpClient client, CancellationToken ct)
    {
        Interlocked.Increment(ref _tcpConnections);
        State.AddLog("tcp connection from " + client.Client.RemoteEndPoint);
        try
        {
            var buffer = new byte[4096];
            var stream = client.GetStream();
            while (await stream.ReadAsync(buffer, ct).ConfigureAwait(false) > 0) { }
        }
        finally
        {
            Interlocked.Decrement(ref _tcpConnections);
        }
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Round-trip through PFX so the private key is usable by SslStream on every platform.
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }
}
