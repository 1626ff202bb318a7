// Stands in for the cloud services the program calls (node lists, sign-in, user info, points,
// AI agent, desktop/terminal upgrade check and package download, product model config, bind-server
// REST, tracking upload); the real servers are not rebuilt. Plain HTTP on 127.0.0.1, answers from its own data file (cloud-data.json) and
// keeps what it receives so a test can read it back.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    /// <summary>One request the stand-in received; for gateway calls Path is the decoded API path.</summary>
    public sealed record ReceivedRequest(string Method, string Path, string Body);

    /// <summary>
    /// In-process cloud stand-in: Start(port) (0 picks a free port), Stop, and the received
    /// requests and tracking events. "{base}" and "{host}" in the data file become this server's
    /// base URL (http://127.0.0.1:PORT) and host (127.0.0.1:PORT).
    /// </summary>
    public sealed class CloudServer : IDisposable
    {
        private const string ApiPrefix = "v1/web-backend-service/";
        private const string AiCreateAuth = "aigc_generateImage";
        private const string NoPermissionCode = "1001005";
        private const int RestOk = 10000, RestPwdFail = 10001, RestHostFail = 10003, RestTokenFail = 10202, RestPlayerNameExist = 10210;

        private readonly string _dataPath;
        private readonly object _sync = new();
        private readonly List<ReceivedRequest> _requests = new();
        private readonly List<string> _trackingEvents = new();
        private readonly Dictionary<string, (JsonObject Account, DateTime Expires)> _tokens = new();
        private HttpListener? _listener;
        private JsonObject _data = new();

        public CloudServer(string? dataPath = null)
        {
            _dataPath = dataPath ?? Path.Combine(AppContext.BaseDirectory, "cloud-data.json");
        }

        public int Port { get; private set; }

        public string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>Every request received, in order.</summary>
        public IReadOnlyList<ReceivedRequest> Requests { get { lock (_sync) { return _requests.ToList(); } } }

        /// <summary>Each tracking event uploaded to /sa, as its JSON text, in order.</summary>
        public IReadOnlyList<string> TrackingEvents { get { lock (_sync) { return _trackingEvents.ToList(); } } }

        public void Start(int port = 0)
        {
            Port = port > 0 ? port : FreePort();
            var text = File.ReadAllText(_dataPath).Replace("{base}", BaseUrl).Replace("{host}", $"127.0.0.1:{Port}");
            _data = JsonNode.Parse(text)!.AsObject();
            DescribePackages(_data);
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            var listener = _listener;
            _ = Task.Run(() => AcceptLoop(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; } // closed by Stop
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) { body = reader.ReadToEnd(); }
            var rawUrl = request.RawUrl ?? "/";
            var q = rawUrl.IndexOf('?');
            var path = q < 0 ? rawUrl : rawUrl[..q];
            var query = ParseQuery(q < 0 ? "" : rawUrl[(q + 1)..]);

            if (path.StartsWith("/packages/"))
            {
                Record(request.HttpMethod, path, body);
                var package = PackageBytes(Uri.UnescapeDataString(path["/packages/".Length..]));
                context.Response.StatusCode = package == null ? 404 : 200;
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = package?.Length ?? 0;
                context.Response.OutputStream.Write(package ?? []);
                context.Response.Close();
                return;
            }

            int status;
            JsonNode reply;
            try
            {
                if (path.EndsWith("/apis") && query.TryGetValue("calrano", out var calrano))
                {
                    // Gateway: the API path and its query travel Base64-encoded in "calrano"; the
                    // upgrade URLs carry it unescaped, so a '+' read as a space is put back.
                    var api = Encoding.UTF8.GetString(Convert.FromBase64String(calrano.Replace(' ', '+')));
                    Record(request.HttpMethod, api, body);
                    (status, reply) = Gateway(request.HttpMethod, api, body, request.Headers["authorization"]);
                }
                else
                {
                    Record(request.HttpMethod, path, body);
                    (status, reply) = Plain(path, query, body, request.Headers["token"]);
                }
            }
            catch (Exception ex)
            {
                (status, reply) = (400, Fail(400, "400", ex.Message));
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private void Record(string method, string path, string body)
        {
            lock (_sync) { _requests.Add(new ReceivedRequest(method, path, body)); }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                // Form decoding: '+' is a space, as WebUtility.UrlEncode writes it.
                var key = Uri.UnescapeDataString((eq < 0 ? pair : pair[..eq]).Replace('+', ' '));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));
            }
            return result;
        }

        #region plain URLs: node lists, care nodes, tracking, bind-server REST

        private (int, JsonNode) Plain(string path, Dictionary<string, string> query, string body, string? token)
        {
            if (path.EndsWith("/host.json")) { return (200, Data("hostList")); }
            if (path.EndsWith("/ntp.json")) { return (200, Data("ntpList")); }
            if (path.EndsWith("/nodes.json") || path.EndsWith("/nodes_test.json"))
            {
                return (200, new JsonObject { ["calrano"] = Data("serverNodes") });
            }
            if (path.EndsWith("/node.json"))
            {
                return (200, new JsonObject { ["statusCode"] = RestOk, ["data"] = new JsonObject { ["calrano"] = Data("otaNode") } });
            }
            if (path.EndsWith("/api/service/nodes")) { return (200, CareNodes(body)); }
            if (path == "/sa") { return Tracking(body); }
            if (path.StartsWith("/Rest/", StringComparison.OrdinalIgnoreCase)) { return Rest(path, query, body, token); }
            return (404, Fail(404, "404", "unknown path " + path));
        }

        private JsonNode Data(string name) => _data[name]?.DeepClone() ?? new JsonObject();

        /// <summary>The bytes of a package the data file holds under "packageFiles" (its text, UTF-8); null when it holds none.</summary>
        private byte[]? PackageBytes(string name) =>
            _data["packageFiles"]?[name] is JsonValue content ? Encoding.UTF8.GetBytes(content.GetValue<string>()) : null;

        /// <summary>
        /// Each release or package whose url names one of the package files gets that file's MD5 (as "md5",
        /// or "checksum.md5" where the entry has a checksum) and, where its size is a number, its size in
        /// bytes, so a download checks out. A size written as text (the desktop release's, in KB) stays.
        /// </summary>
        private void DescribePackages(JsonNode? node)
        {
            if (node is JsonArray items)
            {
                foreach (var item in items) { DescribePackages(item); }
                return;
            }
            if (node is not JsonObject entry) { return; }
            var url = entry["url"] is JsonValue u ? u.ToString() : "";
            var bytes = url.Contains("/packages/") ? PackageBytes(url[(url.LastIndexOf('/') + 1)..]) : null;
            if (bytes != null)
            {
                var md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes));
                if (entry["size"]?.GetValueKind() != System.Text.Json.JsonValueKind.String) { entry["size"] = bytes.Length; }
                if (entry["checksum"] is JsonObject checksum) { checksum["md5"] = md5; }
                else { entry["md5"] = md5; }
            }
            foreach (var (key, child) in entry.ToList())
            {
                if (key != "packageFiles") { DescribePackages(child); }
            }
        }

        private JsonNode CareNodes(string body)
        {
            var lang = ParseJson(body)?["lang"]?.GetValue<string>() ?? "en";
            var nodes = _data["careNodes"]?[lang] ?? _data["careNodes"]?["en"];
            return new JsonObject { ["code"] = 0, ["data"] = nodes?.DeepClone() ?? new JsonArray() };
        }

        /// <summary>Form body "gzip=1&amp;data_list=..." holding a Base64 (gzip) JSON array of events.</summary>
        private (int, JsonNode) Tracking(string body)
        {
            var form = ParseQuery(body);
            if (!form.TryGetValue("data_list", out var dataList) || dataList.Length == 0)
            {
                return (400, Fail(400, "400", "data_list missing"));
            }
            var bytes = Convert.FromBase64String(dataList.Replace(' ', '+'));
            if (form.TryGetValue("gzip", out var gzip) && gzip == "1")
            {
                using var unzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var plain = new MemoryStream();
                unzip.CopyTo(plain);
                bytes = plain.ToArray();
            }
            var events = JsonNode.Parse(bytes)!.AsArray();
            lock (_sync)
            {
                foreach (var trackingEvent in events) { _trackingEvents.Add(trackingEvent!.ToJsonString()); }
            }
            return (200, new JsonObject { ["code"] = 0 });
        }

        /// <summary>
        /// Bind-server REST: host check (OK when a server node names this stand-in as its bind host),
        /// player token (/Rest/players), player name check, identifiers; any other path is 404.
        /// </summary>
        private (int, JsonNode) Rest(string path, Dictionary<string, string> query, string body, string? token)
        {
            var name = path["/Rest/".Length..].Trim('/').ToLowerInvariant();
            var json = ParseJson(body);
            if (name == "host")
            {
                var bindHosts = (_data["serverNodes"] as JsonObject ?? new JsonObject())
                    .SelectMany(lang => lang.Value as JsonArray ?? new JsonArray()).Select(n => n?["bind_host"]?.ToString());
                return (200, RestStatus(bindHosts.Contains(BaseUrl) ? RestOk : RestHostFail));
            }
            if (name == "playerexist" || name == "playeridentifier")
            {
                var account = Account(token);
                if (account == null) { return (200, RestStatus(RestTokenFail)); }
                if (name == "playerexist")
                {
                    var playerName = query.GetValueOrDefault("playerName") ?? json?["playerName"]?.GetValue<string>() ?? "";
                    var exists = account["players"]?.AsArray().Any(p => p?.GetValue<string>() == playerName) == true;
                    return (200, RestStatus(exists ? RestPlayerNameExist : RestOk));
                }
                var number = json?["number"]?.GetValue<int>() ?? 1;
                var ids = new JsonArray(Enumerable.Range(0, number).Select(_ => (JsonNode?)Guid.NewGuid().ToString("N")).ToArray());
                var reply = RestStatus(RestOk);
                reply["data"] = new JsonObject { ["identifierList"] = ids };
                return (200, reply);
            }
            if (name != "players") { return (404, Fail(404, "404", "unknown path " + path)); }

            // The player-token request: {"username","password","playerType"}.
            var signedIn = SignInAccount(json?["username"]?.GetValue<string>(), json?["password"]?.GetValue<string>());
            if (signedIn == null) { return (200, RestStatus(RestPwdFail)); }
            var tokenReply = RestStatus(RestOk);
            tokenReply["data"] = new JsonObject { ["token"] = IssueToken(signedIn), ["playerList"] = new JsonArray() };
            return (200, tokenReply);
        }

        private static JsonObject RestStatus(int status) => new() { ["status"] = new JsonArray(status) };

        #endregion

        #region gateway: sign-in, user info, token refresh, points, AI agent, upgrade checks

        private (int, JsonNode) Gateway(string method, string api, string body, string? authorization)
        {
            var q = api.IndexOf('?');
            var query = ParseQuery(q < 0 ? "" : api[(q + 1)..]);
            var path = (q < 0 ? api : api[..q]).Trim('/');
            if (!path.StartsWith(ApiPrefix)) { return (404, Fail(404, "404", "unknown api " + path)); }
            path = path[ApiPrefix.Length..];

            switch (path)
            {
                case "authenticate/password/puzzle": return SignIn(body);
                case "calrano-desktop-software/check": return (200, Ok(DesktopCheck(body)));
                case "calrano-desktop-software/terminal-software": return (200, Ok(TerminalCheck(body)));
                case "calrano-desktop-software/product-model-config": return (200, Ok(Data("productModelConfig").AsObject()));
            }

            var account = Account(authorization);
            if (account == null) { return (401, Fail(401, "401", "token invalid or expired")); }
            switch (path)
            {
                case "account/token": return (200, Ok(UserInfo(account, BareToken(authorization)!)));
                case "authorize/refresh":
                    return (200, Ok(new JsonObject
                    {
                        ["accessToken"] = IssueToken(account),
                        ["expiresIn"] = TokenSeconds,
                        ["tokenType"] = "Bearer"
                    }));
            }

            if (path.StartsWith("aigc/") && !HasAuth(account, AiCreateAuth))
            {
                return (406, Fail(406, NoPermissionCode, "用户没有权限"));
            }
            lock (_sync)
            {
                switch (path)
                {
                    case "aigc/queue-status":
                        return (200, Ok(new JsonObject { ["hasQueuedTask"] = account["queuedTask"]?.GetValue<bool>() ?? false }));
                    case "aigc/cancel":
                        account["queuedTask"] = false;
                        return (200, Ok(new JsonObject()));
                    case "aigc/credit/balance":
                        return (200, Ok(new JsonObject { ["balance"] = account["creditBalance"]?.GetValue<int>() ?? 0 }));
                    case "aigc/credit/detail":
                        var items = account["creditDetail"]?.AsArray().ToList() ?? new List<JsonNode?>();
                        var top = int.Parse(query.GetValueOrDefault("top") ?? "20");
                        var skip = int.Parse(query.GetValueOrDefault("skip") ?? "0");
                        var page = new JsonArray(items.Skip(skip).Take(top).Select(i => i?.DeepClone()).ToArray());
                        return (200, Ok(new JsonObject { ["total"] = items.Count, ["items"] = page }));
                    case "aigc/watermark" when method == "PUT":
                        var set = ParseJson(body) ?? new JsonObject();
                        account["watermark"] = new JsonObject
                        {
                            ["enable"] = set["enable"]?.GetValue<bool>() ?? false,
                            ["watermarkPosition"] = set["watermarkPosition"]?.GetValue<int>() ?? 0
                        };
                        return (200, Ok(new JsonObject()));
                    case "aigc/watermark":
                        var watermark = account["watermark"]?.DeepClone().AsObject()
                                        ?? new JsonObject { ["enable"] = false, ["watermarkPosition"] = 0 };
                        return (200, Ok(watermark));
                }
            }
            return (404, Fail(404, "404", "unknown api " + path));
        }

        /// <summary>Password sign-in: {"identify","password",...}; a wrong pair is refused with an error detail.</summary>
        private (int, JsonNode) SignIn(string body)
        {
            var json = ParseJson(body);
            var account = SignInAccount(json?["identify"]?.GetValue<string>(), json?["password"]?.GetValue<string>());
            if (account == null) { return (200, Fail(400, "1001002", "account or password wrong")); }
            return (200, Ok(UserInfo(account, IssueToken(account))));
        }

        /// <summary>Newer release from the data file when its versionCode is above the caller's; else no URL (up to date).</summary>
        private JsonObject DesktopCheck(string body)
        {
            var current = ParseJson(body)?["softwareVersionCode"]?.GetValue<long>() ?? 0;
            var release = _data["desktopRelease"];
            var releaseCode = long.TryParse(release?["versionCode"]?.GetValue<string>(), out var code) ? code : 0;
            return releaseCode > current ? release!.DeepClone().AsObject() : new JsonObject();
        }

        /// <summary>A package for the terminal's model with a higher version than the terminal's; else no URL.</summary>
        private JsonObject TerminalCheck(string body)
        {
            var terminal = ParseJson(body)?["terminalInfo"];
            var model = terminal?["deviceModel"]?.GetValue<string>() ?? "";
            var version = terminal?["version"]?.GetValue<string>() ?? "";
            foreach (var package in _data["terminalPackages"]?.AsArray() ?? new JsonArray())
            {
                var fits = package?["deviceModels"]?.AsArray().Any(m =>
                    string.Equals(m?["deviceModel"]?.GetValue<string>(), model, StringComparison.OrdinalIgnoreCase)) == true;
                if (fits && CompareVersions(package!["version"]?.GetValue<string>() ?? "", version) > 0)
                {
                    return package.DeepClone().AsObject();
                }
            }
            return new JsonObject();
        }

        private static int CompareVersions(string a, string b)
        {
            // The numbers in the text: "V9.0.0" gives 9, 0, 0 and the firmware form "V090000CN0001" gives 90000, 1.
            static long[] Parts(string v) => System.Text.RegularExpressions.Regex.Matches(v, @"\d+")
                .Select(m => long.Parse(m.Value)).ToArray();
            var x = Parts(a);
            var y = Parts(b);
            for (var i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                var c = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
                if (c != 0) { return c; }
            }
            return 0;
        }

        private JsonObject UserInfo(JsonObject account, string token) => new()
        {
            ["id"] = account["id"]?.DeepClone(),
            ["oid"] = account["oid"]?.DeepClone(),
            ["wid"] = account["wid"]?.DeepClone(),
            ["type"] = account["type"]?.DeepClone(),
            ["name"] = account["name"]?.DeepClone(),
            ["loginId"] = account["email"]?.DeepClone(),
            ["initialized"] = true,
            ["identifyInfo"] = new JsonObject
            {
                ["countryCode"] = account["countryCode"]?.DeepClone(),
                ["email"] = account["email"]?.DeepClone(),
                ["mobilePhone"] = account["mobilePhone"]?.DeepClone(),
                ["name"] = account["name"]?.DeepClone()
            },
            ["statusInfo"] = new JsonObject { ["lockType"] = 0, ["valid"] = true },
            ["token"] = new JsonObject { ["token"] = token, ["expiresIn"] = TokenSeconds, ["type"] = "Bearer", ["scope"] = new JsonArray() },
            ["modules"] = account["modules"]?.DeepClone() ?? new JsonArray(),
            ["resourceData"] = account["resourceData"]?.DeepClone() ?? new JsonObject()
        };

        /// <summary>Success body: the payload plus an error block whose code is 0 and detail code "0".</summary>
        private static JsonObject Ok(JsonObject payload)
        {
            payload["error"] = ErrorBlock(0, "0", "success");
            return payload;
        }

        private static JsonObject Fail(int code, string detailCode, string message) => new() { ["error"] = ErrorBlock(code, detailCode, message) };

        private static JsonObject ErrorBlock(int code, string detailCode, string message) => new()
        {
            ["code"] = code,
            ["message"] = message,
            ["details"] = new JsonObject
            {
                ["result"] = new JsonObject { ["code"] = detailCode, ["message"] = message, ["target"] = "", ["args"] = new JsonArray() }
            }
        };

        #endregion

        #region accounts and tokens

        private int TokenSeconds => _data["tokenExpiresIn"]?.GetValue<int>() ?? 86400;

        private IEnumerable<JsonObject> Accounts => (_data["accounts"]?.AsArray() ?? new JsonArray()).OfType<JsonObject>();

        /// <summary>The account whose email, mobile phone, name or oid is the identify and whose password matches.</summary>
        private JsonObject? SignInAccount(string? identify, string? password)
        {
            if (string.IsNullOrEmpty(identify) || password == null) { return null; }
            var account = Accounts.FirstOrDefault(a =>
                new[] { "email", "mobilePhone", "name", "oid" }.Any(k => a[k]?.ToString() == identify));
            return account != null && account["password"]?.GetValue<string>() == password ? account : null;
        }

        private string IssueToken(JsonObject account)
        {
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
            lock (_sync) { _tokens[token] = (account, DateTime.UtcNow.AddSeconds(TokenSeconds)); }
            return token;
        }

        private static string? BareToken(string? header) =>
            header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..] : header;

        private JsonObject? Account(string? header)
        {
            var token = BareToken(header);
            if (string.IsNullOrEmpty(token)) { return null; }
            lock (_sync)
            {
                return _tokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.UtcNow ? entry.Account : null;
            }
        }

        /// <summary>Same rule as the program's AuthList: resources of the account's modules.</summary>
        private static bool HasAuth(JsonObject account, string auth)
        {
            var modules = account["modules"]?.AsArray().Select(m => m?.GetValue<string>()) ?? Enumerable.Empty<string?>();
            return modules.Any(m => m != null && account["resourceData"]?[m]?.AsArray().Any(r => r?.GetValue<string>() == auth) == true);
        }

        private static JsonNode? ParseJson(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) { return null; }
            try { return JsonNode.Parse(body); }
            catch (System.Text.Json.JsonException) { return null; }
        }

        #endregion
    }
}
