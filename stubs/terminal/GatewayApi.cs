// Stand-in for the LED display terminal (a device, not rebuilt): the gateway HTTP(S) API that
// 007_BrireriaCoreDevice calls (paths under /terminal/... and the OTA /api/system/ota/...).
// Every reply is {"code":0|error,"message":"...","data":...}. After login the token is expected in
// the "Authorization" header (raw or "Bearer <token>"), a "token" header or a "token" query value.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

internal sealed class GatewayApi(TerminalServer server)
{
    public const int Ok = 0;
    public const int BadRequest = 400;
    public const int NotLoggedIn = 401;
    public const int NotFound = 404;
    public const int LoginFailed = 2001;
    public const int NameNotAllowed = 72;
    public const int OtaUpgrading = 1021;
    public const int NoUpgradePackage = 1;

    private const string V1 = "/terminal/core/v1";
    private TerminalState S => server.State;
    private string _lastRunningZip = "";
    private string _lastRunningText = "";
    private int _screenshots;

    public HttpResponse Handle(HttpRequest req)
    {
        string path = req.Path.Length > 1 ? req.Path.TrimEnd('/') : req.Path;
        try
        {
            if (path == "/") return Reply(new JsonObject { ["sn"] = S.Sn, ["productName"] = S.ProductName });
            if (path == V1 + "/login") return Login(req);
            // Files are also served by their own path (the device code's image URLs), as the terminal does.
            if (req.Method == "GET" && !path.StartsWith("/terminal/") && S.GetFile(path) is { } raw)
                return HttpResponse.Bytes(raw, ContentTypeOf(path));
            if (!IsAuthorized(req)) return Fail(NotLoggedIn, "not logged in");
            return Route(req, path);
        }
        catch (JsonException e)
        {
            return Fail(BadRequest, "bad json: " + e.Message);
        }
        catch (FormatException e)
        {
            return Fail(BadRequest, e.Message);
        }
    }

    private HttpResponse Route(HttpRequest req, string path)
    {
        switch (path)
        {
            case V1 + "/login/account/modify": return ChangePassword(req);
            case V1 + "/version": return Reply(VersionInfo());
            case V1 + "/support/function/config": return Reply(new JsonObject { ["version"] = "1", ["config_info"] = S.Capabilities.DeepClone() });
            case V1 + "/screen/name/address": return Reply(ScreenUserInfo());
            case V1 + "/version/userinfo/modify": return ModifyScreenUserInfo(req);
            case V1 + "/execute/reboot": return Reboot(req);
            case V1 + "/time": return Time(req);
            case V1 + "/time/ntp/service" when req.Method != "GET":
                // The NTP service switch is kept and answered as the int the program reads: 1 on, 0 off.
                var ntp = Value(req);
                S.SetSetting(path, ntp);
                S.AddLog("ntp service " + (Bool(ntp, "enable") ? "on" : "off"));
                return Reply(Bool(ntp, "enable") ? 1 : 0);
            case V1 + "/calrano/bind" when req.Method != "GET": return BindCloud(req);
            case V1 + "/network/wifi/list": return Reply(WifiList());
            case V1 + "/network/wifi/connect":
            case V1 + "/network/wifi/disconnect":
            case V1 + "/network/wifi/forget": return WifiConnect(path, Str(Value(req), "ssid"));
            case V1 + "/monitor/ledport/state":
            case V1 + "/monitor/ledport/state/get": return Reply(LedPorts());
            case V1 + "/tools/software/installed": return Reply(new JsonObject { ["appInfos"] = new JsonArray([.. S.InstalledApps]) });
            case V1 + "/tools/software/running": return Reply(new JsonObject { ["appInfos"] = new JsonArray([.. S.RunningApps]) });
            case V1 + "/tools/software/run":
            case V1 + "/tools/software/stop":
            case V1 + "/tools/software/uninstall":
                string package = Str(Value(req), "packageName");
                return S.ControlApp(package, path[(path.LastIndexOf('/') + 1)..]) ? Reply(null) : Fail(NotFound, "no such app: " + package);
            case V1 + "/play/control": return PlayControl(req);
            case V1 + "/play/program/playing":
            case V1 + "/play/program/playing/get": return Reply(PlayingInfo());
            case V1 + "/play/transfer/start": return StartTransfer(req);
            case V1 + "/play/transfer/end": return EndTransfer(req);
            case V1 + "/play/program/page": return ProgramPage(req);
            case V1 + "/play/program/info-id": return ProgramDetail(req);
            case V1 + "/play/program/count": return ProgramCount();
            case V1 + "/play/program/list/delete/delete": return DeletePrograms(req);
            case V1 + "/media/clear/all": return ClearMedia(unusedOnly: false);
            case V1 + "/media/clear/unused": return ClearMedia(unusedOnly: true);
            case V1 + "/program/compress": return CompressProgram(req);
            case V1 + "/file/delete": return DeleteFile(Str(Value(req), "url"));
            case V1 + "/update/font": return UpdateFont(req);
            case V1 + "/play/log/path":
                var days = S.FilePaths.Where(f => f.StartsWith(TerminalState.PlayLogDir + "/", StringComparison.Ordinal)).Select(f => (JsonNode?)f[(TerminalState.PlayLogDir.Length + 1)..]);
                return Reply(new JsonObject { ["url"] = TerminalState.PlayLogDir, ["logList"] = new JsonArray(days.ToArray()) });
            case V1 + "/screen/screenshot": return Screenshot(req);
            case V1 + "/selfcheck/start": return StartSelfCheck();
            case V1 + "/selfcheck/stop": _selfCheckStarted = null; return Reply(new JsonObject { ["code"] = Ok, ["des"] = "success", ["msg"] = "success" });
            case V1 + "/selfcheck/process/screen": return Reply(SelfCheckState());
            case V1 + "/selfcheck/result": return SelfCheckReport();
            case "/terminal/tools/v1/file/uploadUseBinary":
            case "/terminal/tools/v2/file/upload": return Upload(req);
            case "/terminal/tools/v1/file/download": return Download(req);
            case "/terminal/tools/v1/file/download/quick/key": return FileMd5(req);
            case "/terminal/tools/v1/file":
                return req.Method == "DELETE" ? DeleteFile(req.Param("filePath", "path")) : Download(req);
            case "/terminal/emergency/v1/file/storage/path": return StoragePath(req);
            case V1 + "/upgrade/verify/feasibility": return VerifyUpgrade(req);
            case "/terminal/emergency/v1/upgrade": return LocalUpgrade(req);
            case "/terminal/emergency/v1/upgrade/ota/version":
            case "/terminal/extend/v1/api/system/ota/detectVersion":
            case "/api/system/ota/detectVersion": return DetectOtaVersion();
            case "/terminal/emergency/v1/upgrade/ota":
            case "/terminal/extend/v1/api/system/ota/upgradeForOta":
            case "/api/system/ota/upgradeForOta": return StartOta(req);
            case "/terminal/emergency/v1/upgrade/status":
            case "/terminal/extend/v1/api/system/ota/checkUpgradeStatus":
            case "/api/system/ota/checkUpgradeStatus": // read bare, without the envelope
                return new HttpResponse { Body = Encoding.UTF8.GetBytes(UpgradeState().ToJsonString(Plain)) };
            case V1 + "/log/running/zip/get":
            case V1 + "/log/sys/running/zip/get": return ZipRunningLog();
            case V1 + "/running/log/zip/check":
            case V1 + "/sys/log/zip/check": return Reply(ZipCheck());
            case V1 + "/sys/log/clear": S.ClearLog(); return Reply(null);
            case V1 + "/jt/traffic":
            case V1 + "/jt/traffic/udp": // traffic-sign commands: {"trafficData": base64 bytes}, first byte the opcode
                return Reply(new JsonObject { ["trafficData"] = Convert.ToBase64String(Traffic(Convert.FromBase64String(Str(Value(req), "trafficData")))) });
            case V1 + "/jt/partial": return PartialUpdate(Value(req));
            case V1 + "/monitor/history/record": return Reply(LogRecords(req, S.OperationRecords, "timeSortOrder"));
            case V1 + "/monitor/history/alter": return Reply(LogRecords(req, S.AlarmRecords, "alterTimeSort"));
            case "/terminal/emergency/v1/ssh/service/status": return Setting(req, V1 + "/ssh/service/status");
            default:
                if (path.StartsWith("/terminal/", StringComparison.Ordinal) || path.StartsWith("/api/", StringComparison.Ordinal))
                    return Setting(req, path);
                return new HttpResponse { Status = 404, Body = Envelope(NotFound, "no such path", null) };
        }
    }

    // ---------------------------------------------------------------- envelope and body helpers

    /// <summary>Non-ASCII text and '+' are written as they are, not as \u escapes.</summary>
    internal static readonly JsonSerializerOptions Plain = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static byte[] Envelope(int code, string message, JsonNode? data) =>
        Encoding.UTF8.GetBytes(new JsonObject { ["code"] = code, ["message"] = message, ["data"] = data }.ToJsonString(Plain));

    private static HttpResponse Reply(JsonNode? data) => new() { Body = Envelope(Ok, "success", data) };

    private static HttpResponse Fail(int code, string message, JsonNode? data = null) =>
        new() { Body = Envelope(code, message, data) };

    private bool IsAuthorized(HttpRequest req)
    {
        if (!server.RequireLogin) return true;
        string token = req.Header("Authorization");
        if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token[7..];
        if (token.Length == 0) token = req.Header("token");
        if (token.Length == 0) token = req.Param("token");
        return S.IsTokenValid(token.Trim());
    }

    /// <summary>
    /// The request body as JSON: a JSON body (a JSON string holding JSON is read through), the
    /// "param"/"data" field of a multipart body, or else the query/form parameters as an object.
    /// </summary>
    private static JsonNode? Body(HttpRequest req)
    {
        string text = req.IsMultipart ? req.Param("param", "data") : Encoding.UTF8.GetString(req.Body).Trim();
        // A form body is read as parameters unless it is JSON sent under a form content type.
        if (req.IsForm && !text.StartsWith('{') && !text.StartsWith('[')) text = "";
        if (text.Length == 0)
        {
            if (req.Parameters.Count == 0) return null;
            var fromParams = new JsonObject();
            foreach (var (k, v) in req.Parameters) fromParams[k] = v;
            return fromParams;
        }
        var node = JsonNode.Parse(text);
        if (node is JsonValue v2 && v2.TryGetValue<string>(out var inner) && inner.TrimStart().StartsWith('{'))
            node = JsonNode.Parse(inner);
        return node;
    }

    /// <summary>The value carried by a request: its body, or the "reqData" member when the body wraps it.</summary>
    private static JsonNode? Value(HttpRequest req)
    {
        var body = Body(req);
        if (body is JsonObject o)
        {
            foreach (var (k, v) in o)
            {
                if (k.Equals("reqData", StringComparison.OrdinalIgnoreCase)) return v?.DeepClone();
            }
        }
        return body;
    }

    /// <summary>Member lookup that ignores case, for bodies whose classes the device code names without attributes.</summary>
    private static JsonNode? Member(JsonNode? node, string name)
    {
        if (node is not JsonObject o) return null;
        foreach (var (k, v) in o)
        {
            if (k.Equals(name, StringComparison.OrdinalIgnoreCase)) return v;
        }
        return null;
    }

    private static string Str(JsonNode? node, string name) =>
        Member(node, name) is JsonValue v ? v.ToString() : "";

    internal static double? Num(JsonNode? node, string name)
    {
        var m = Member(node, name);
        if (m is JsonValue v)
        {
            if (v.GetValueKind() == System.Text.Json.JsonValueKind.Number) return double.Parse(v.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
            if (v.TryGetValue<string>(out var s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)) return d;
        }
        return null;
    }

    private static bool Bool(JsonNode? node, string name) =>
        Member(node, name) is JsonValue v && ((v.TryGetValue<bool>(out var b) && b) || (v.TryGetValue<string>(out var s) && bool.TryParse(s, out b) && b));

    private static string ContentTypeOf(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".json" => "application/json",
        ".zip" => "application/zip",
        ".txt" or ".log" => "text/plain",
        _ => "application/octet-stream",
    };

    // ---------------------------------------------------------------- settings kept by path

    /// <summary>
    /// GET reads what the last write stored (or the terminal's initial value), POST/PUT store the
    /// request value and answer it, DELETE forgets it. A ".../get" path reads its base path.
    /// </summary>
    private HttpResponse Setting(HttpRequest req, string path)
    {
        bool read = req.Method == "GET" || path.EndsWith("/get", StringComparison.Ordinal);
        string key = path.EndsWith("/get", StringComparison.Ordinal) ? path[..^4] : path;
        if (read)
        {
            return S.HasSetting(key) ? Reply(S.GetSetting(key)) : Fail(NotFound, "nothing set at " + key);
        }
        if (req.Method == "DELETE")
        {
            return S.RemoveSetting(key) ? Reply(null) : Fail(NotFound, "nothing set at " + key);
        }

        var value = Value(req);
        string? refused = Validate(key, value);
        if (refused != null) return Fail(BadRequest, refused);
        S.SetSetting(key, value);
        S.AddLog($"set {key} = {value?.ToJsonString()}");
        if (Recorded.TryGetValue(key, out var r))
            S.AddOperationRecord(r.Type, 10, r.Detail, 3000, r.Slot == null ? null : new JsonObject { [r.Slot] = Member(value, r.Member!)?.DeepClone() });
        AfterSetting(key, value);
        return Reply(value);
    }

    /// <summary>Settings whose write goes into the operation log: run-record type and detail, and the value slot it fills from which member.</summary>
    private static readonly Dictionary<string, (int Type, int Detail, string? Slot, string? Member)> Recorded = new()
    {
        [V1 + "/brightness"] = (103, 4003, "Brightness", "ratio"),
        [V1 + "/color-temperature"] = (103, 4004, "ColorTemp", "colorTemperature"),
        [V1 + "/screen/power/display/control"] = (103, 4000, "ScreenState", "state"),
        [V1 + "/video/source"] = (102, 3000, "Source", "source"),
        [V1 + "/care/bind"] = (108, 9001, null, null),
        [V1 + "/screen/config"] = (110, 11000, null, null),
    };

    /// <summary>Ranges the terminal enforces on the values it keeps.</summary>
    private string? Validate(string key, JsonNode? value)
    {
        switch (key)
        {
            case V1 + "/brightness":
                var ratio = Num(value, "ratio") ?? Num(value, "value") ?? Num(value, "brightness");
                return ratio is < 0 or > 100 ? "brightness out of range 0-100" : null;
            case V1 + "/color-temperature":
                var range = S.GetSetting(V1 + "/color-temperature/range");
                var t = Num(value, "colorTemperature");
                return t != null && (t < Num(range, "minValue") || t > Num(range, "maxValue"))
                    ? "colour temperature out of range" : null;
            case V1 + "/screen/power/display/control":
                var state = Num(value, "state");
                return state is < 0 or > 4 ? "state must be 0-4" : null;
            default:
                return null;
        }
    }

    /// <summary>Settings whose change the terminal announces on its WebSocket channel.</summary>
    private void AfterSetting(string key, JsonNode? value)
    {
        switch (key)
        {
            case V1 + "/care/bind":
                server.Push("bind_care_status_result", value);
                break;
            case V1 + "/video/source":
                // The source switched to becomes the current one in the source list.
                var sources = S.GetSetting(V1 + "/video/source/list")!;
                sources["currentSource"] = (int)(Num(value, "source") ?? 0);
                S.SetSetting(V1 + "/video/source/list", sources);
                server.Push("screen_source_state_change", value);
                break;
            case V1 + "/power/relay/status":
                // Each relay written (by name, else by powerIndex) takes the new status in the relay list.
                var relays = S.GetSetting(V1 + "/power/relay")!;
                foreach (var set in value as JsonArray ?? new JsonArray())
                    foreach (var relay in (JsonArray)relays["relayStatus"]!)
                        if (Str(set, "name") is { Length: > 0 } name ? Str(relay, "name") == name : Num(relay, "powerIndex") == Num(set, "powerIndex"))
                            relay!["status"] = (int)(Num(set, "status") ?? 0);
                S.SetSetting(V1 + "/power/relay", relays);
                break;
            case V1 + "/screen/config":
                server.Push("screen_display_configScreen_result", new JsonObject { ["result"] = true, ["config"] = value?.DeepClone() });
                break;
        }
    }

    // ---------------------------------------------------------------- identity and account

    private HttpResponse Login(HttpRequest req)
    {
        var body = Value(req);
        string sn = Str(body, "sn");
        string user = Str(body, "username");
        if (user.Length == 0) user = S.UserName;
        string? token = sn.Length > 0 && sn != S.Sn ? null : S.Login(user, Str(body, "password"));
        var data = new JsonObject
        {
            ["sn"] = S.Sn,
            ["username"] = user,
            ["validition"] = token != null,
            ["logined"] = token != null,
            ["loginedUsernames"] = new JsonArray(S.LoggedInUsers.Select(u => (JsonNode?)u).ToArray()),
            ["encrypt"] = "",
            ["token"] = token,
        };
        return token == null ? Fail(LoginFailed, "wrong user name or password", data) : Reply(data);
    }

    private HttpResponse ChangePassword(HttpRequest req)
    {
        var body = Value(req);
        bool changed = S.ChangePassword(Str(body, "username"), Str(body, "password"), Str(body, "newPassword"));
        S.AddOperationRecord(100, 10, 1001, 3000, done: changed);
        return changed ? Reply(null) : Fail(LoginFailed, "wrong user name or password");
    }

    private JsonObject VersionInfo() => new()
    {
        ["sn"] = S.Sn,
        ["productName"] = S.ProductName,
        ["aliasName"] = S.AliasName,
        ["model"] = S.SystemVersion,
        ["mainVersion"] = MainVersion(S.SystemVersion),
        ["osVersion"] = MainVersion(S.SystemVersion),
        ["fpga"] = "1.0.0",
        ["mac"] = S.Mac,
        ["platform"] = S.Platform,
        ["publishTime"] = "2026-01-01",
        ["registerAddress"] = Str(S.GetSetting(V1 + "/screen/name/address"), "address"),
        ["supportRegion"] = new JsonArray(new JsonObject { ["region"] = "GLOBAL" }),
    };

    /// <summary>
    /// The dotted version the app reports, read from the firmware text: "V050000CN0001" gives
    /// "5.0.0.0001" (two digits a part, then the build after CN); a dotted text keeps its parts.
    /// </summary>
    internal static string MainVersion(string firmware)
    {
        var parts = firmware.TrimStart('V', 'v').Split("CN");
        string head = parts[0].Contains('.') ? parts[0]
            : string.Join(".", Enumerable.Range(0, parts[0].Length / 2).Select(i => int.Parse(parts[0].Substring(2 * i, 2))));
        return parts.Length > 1 ? $"{head}.{parts[1]}" : head;
    }

    private JsonObject ScreenUserInfo() => new()
    {
        ["aliasName"] = S.AliasName,
        ["registerAddress"] = S.GetSetting(V1 + "/screen/name/address") ?? new JsonObject(),
    };

    private HttpResponse ModifyScreenUserInfo(HttpRequest req)
    {
        var body = Value(req);
        string alias = Str(body, "aliasName");
        if (alias.Length == 0) return Fail(BadRequest, "aliasName missing");
        S.AliasName = alias;
        if (Member(body, "registerAddress") is JsonObject address) S.SetSetting(V1 + "/screen/name/address", address);
        S.AddLog("alias set to " + alias);
        S.AddOperationRecord(100, 10, 1000, 3000);
        return Reply(ScreenUserInfo());
    }

    /// <summary>
    /// Binding to a cloud server {baseUrl, username, password, data{playerList, token}}: the bind status
    /// GET calrano/bind reports changes, and the answer is the request's data (the players bound).
    /// </summary>
    private HttpResponse BindCloud(HttpRequest req)
    {
        var value = Value(req);
        var data = Member(value, "data");
        var players = Member(data, "playerList") as JsonArray ?? [];
        var status = new JsonObject
        {
            ["isBind"] = players.Count > 0, ["baseUrl"] = Str(value, "baseUrl"), ["username"] = Str(value, "username"),
            ["serverPlayerName"] = players.Count > 0 ? Str(players[0], "name") : "",
        };
        S.SetSetting(V1 + "/calrano/bind", status);
        S.AddLog($"cloud bind {status["baseUrl"]} {status["serverPlayerName"]}");
        S.AddOperationRecord(108, 10, 9000, 3000, done: players.Count > 0);
        server.Push("bind_calrano_status_result", status);
        return Reply(data?.DeepClone());
    }

    /// <summary>The networks the scan finds, none while Wi-Fi is switched off; the connected one has state 2.</summary>
    private JsonObject WifiList()
    {
        bool on = Num(S.GetSetting(V1 + "/network/wifi/enable"), "openState") != 0;
        var found = on ? S.WifiNetworks : [];
        return new JsonObject
        {
            ["wifiList"] = new JsonArray([.. found.Select((w, i) => (JsonNode?)new JsonObject
            {
                ["ssid"] = w.Ssid, ["bssid"] = $"02:00:00:00:01:{i:x2}", ["level"] = w.Level, ["security"] = w.Security,
                ["state"] = w.Ssid == S.WifiConnectedSsid ? 2 : 0,
            })]),
        };
    }

    /// <summary>connect joins a network the scan finds; disconnect and forget leave the connected one.</summary>
    private HttpResponse WifiConnect(string path, string ssid)
    {
        if (path.EndsWith("/connect", StringComparison.Ordinal))
        {
            if (S.WifiNetworks.All(w => w.Ssid != ssid)) return Fail(NotFound, "no such network: " + ssid);
            S.WifiConnectedSsid = ssid;
        }
        else if (S.WifiConnectedSsid == ssid) S.WifiConnectedSsid = "";
        S.AddLog($"wifi {path[(path.LastIndexOf('/') + 1)..]} {ssid}");
        S.AddOperationRecord(106, 10, 7002, 3000, new JsonObject { ["Wifi"] = ssid });
        return Reply(null);
    }

    /// <summary>
    /// One entry a LED port: linked (status 1) when the screen configuration puts a cabinet on it, and its
    /// load the share of a port's 655,360 pixels those cabinets take.
    /// </summary>
    private JsonArray LedPorts()
    {
        var boards = (Member(S.GetSetting(V1 + "/screen/config"), "screenAttributes") as JsonArray ?? [])
            .SelectMany(a => Member(a, "scanInfos") as JsonArray ?? []).ToList();
        return new JsonArray([.. Enumerable.Range(0, S.LedPortCount).Select(i =>
        {
            var onPort = boards.Where(b => Num(b, "portIndex") == i).ToList();
            return (JsonNode?)new JsonObject
            {
                ["index"] = i, ["status"] = onPort.Count > 0 ? 1 : 0, ["isMasterPort"] = true, ["belongPort"] = i, ["type"] = 0,
                ["loadRate"] = onPort.Sum(b => (Num(b, "width") ?? 0) * (Num(b, "height") ?? 0)) / 655360,
            };
        })]);
    }

    // ---------------------------------------------------------------- device control

    /// <summary>IMMEDIATELY (or no execution type) reboots now; any other execution type is kept as the reboot policy.</summary>
    private HttpResponse Reboot(HttpRequest req)
    {
        var value = Value(req);
        string execution = Str(value, "executionType");
        if (execution.Length == 0 || execution.Equals("IMMEDIATELY", StringComparison.OrdinalIgnoreCase))
        {
            S.Reboot(Str(value, "reason"));
            S.AddOperationRecord(104, 10, 5000, 3000);
            return Reply(new JsonObject { ["rebootCount"] = S.RebootCount });
        }
        S.SetSetting(V1 + "/reboot/policy", value);
        S.AddLog("reboot policy set");
        S.AddOperationRecord(104, 10, 5001, 3001, new JsonObject { ["TaskCount"] = (Member(value, "conditions") as JsonArray)?.Count ?? 0 });
        return Reply(value);
    }

    /// <summary>The terminal clock: a write of utcTimeMillis moves it, a read reports it with the time zone.</summary>
    private HttpResponse Time(HttpRequest req)
    {
        if (req.Method != "GET")
        {
            var value = Value(req);
            if (Num(value, "utcTimeMillis") is { } millis)
                S.ClockOffset = DateTimeOffset.FromUnixTimeMilliseconds((long)millis).UtcDateTime - DateTime.UtcNow;
            string zone = Str(value, "timeZone");
            if (zone.Length > 0) S.TimeZone = zone;
            S.AddLog("time set");
            S.AddOperationRecord(105, 10, 6000, 3000);
        }
        var now = new DateTimeOffset(S.NowUtc);
        var offset = S.UtcOffset(S.NowUtc);
        return Reply(new JsonObject
        {
            ["utcTimeMillis"] = now.ToUnixTimeMilliseconds(),
            ["timeZone"] = S.TimeZone,
            ["gmt"] = $"GMT{(offset < TimeSpan.Zero ? '-' : '+')}{offset.Duration():hh\\:mm}",
        });
    }

    /// <summary>play / pause / resume / stop, optionally naming the program identifier to play.</summary>
    private HttpResponse PlayControl(HttpRequest req)
    {
        var value = Value(req);
        string action = Str(value, "action").ToLowerInvariant();
        string id = Str(value, "identifier");
        var programs = S.Programs;
        switch (action)
        {
            case "play":
                if (id.Length == 0) id = S.PlayingIdentifier.Length > 0 ? S.PlayingIdentifier : programs.LastOrDefault()?["identifier"]?.ToString() ?? "";
                if (programs.All(p => p["identifier"]?.ToString() != id)) return Fail(NotFound, "no such program: " + id);
                S.PlayingIdentifier = id;
                S.PlayState = "playing";
                break;
            case "pause":
                if (S.PlayState != "playing") return Fail(BadRequest, "nothing is playing");
                S.PlayState = "paused";
                break;
            case "resume":
                if (S.PlayState != "paused") return Fail(BadRequest, "nothing is paused");
                S.PlayState = "playing";
                break;
            case "stop":
                S.PlayState = "stopped";
                break;
            default:
                return Fail(BadRequest, "action must be play, pause, resume or stop");
        }
        S.AddLog($"play control {action} {S.PlayingIdentifier}");
        var info = PlayingInfo();
        // play 12, pause 16, stop 17; a resume is a play again
        S.AddOperationRecord(107, action switch { "pause" => 16, "stop" => 17, _ => 12 }, 8001, 3000, new JsonObject { ["PlayName"] = info["name"]?.ToString() });
        server.Push("play_event", info);
        WritePlayLog(info);
        return Reply(info);
    }

    private JsonObject PlayingInfo()
    {
        var program = S.Programs.FirstOrDefault(p => p["identifier"]?.ToString() == S.PlayingIdentifier);
        return new JsonObject
        {
            ["identifier"] = S.PlayingIdentifier,
            ["name"] = program?["name"]?.ToString() ?? "",
            ["playState"] = S.PlayState,
            ["statusCode"] = S.PlayState == "playing" ? 1 : 0,
        };
    }

    private string _playingName = "";
    private DateTime _playingSince;

    /// <summary>Each stretch a program played ends in one line {mediaName, in, out, duration ms} of the day's play log.</summary>
    private void WritePlayLog(JsonObject info)
    {
        var now = S.NowUtc;
        if (_playingName.Length > 0)
        {
            string file = $"{TerminalState.PlayLogDir}/{now:yyyy-MM-dd}.json";
            string line = new JsonObject
            {
                ["mediaName"] = _playingName, ["in"] = _playingSince.ToString("yyyy-MM-dd HH:mm:ss"),
                ["out"] = now.ToString("yyyy-MM-dd HH:mm:ss"), ["duration"] = (long)(now - _playingSince).TotalMilliseconds,
            }.ToJsonString(Plain) + "\n";
            S.PutFile(file, [.. S.GetFile(file) ?? [], .. Encoding.UTF8.GetBytes(line)]);
        }
        _playingName = info["playState"]?.ToString() == "playing" ? info["name"]?.ToString() ?? "" : "";
        _playingSince = now;
    }

    /// <summary>A PNG of what the screen shows: black when the screen is off, grey by brightness otherwise.</summary>
    private HttpResponse Screenshot(HttpRequest req)
    {
        var value = Value(req);
        int width = (int)Math.Clamp(Num(value, "width") ?? 192, 1, 1920);
        int height = (int)Math.Clamp(Num(value, "height") ?? 108, 1, 1080);
        bool screenOn = Num(S.GetSetting(V1 + "/screen/power/display/control"), "state") != 3;
        double ratio = Num(S.GetSetting(V1 + "/brightness"), "ratio") ?? 100;
        byte level = screenOn ? (byte)Math.Round(255 * ratio / 100) : (byte)0;
        byte[] png = Png.Solid(width, height, level, level, level);
        string path = $"{TerminalState.ScreenshotDir}/screenshot_{++_screenshots}.png";
        S.PutFile(path, png);
        return Reply(new JsonObject
        {
            ["path"] = path, ["width"] = width, ["height"] = height, ["suffix"] = "png",
            ["base64"] = Convert.ToBase64String(png),
        });
    }

    // ---------------------------------------------------------------- self-check

    private const int SelfCheckModules = 4;
    private DateTime? _selfCheckStarted;
    private string _selfCheckReport = "";

    /// <summary>A self-check runs its modules one per 250 ms; code 16 while one is running.</summary>
    private HttpResponse StartSelfCheck()
    {
        if (SelfCheckState()["state"]!.GetValue<int>() != 0) return Fail(16, "self-check running");
        _selfCheckStarted = DateTime.UtcNow;
        _selfCheckReport = "";
        S.AddLog("self-check started");
        return Reply(new JsonObject { ["code"] = Ok, ["des"] = "success", ["msg"] = "success" });
    }

    /// <summary>state 1 while modules are left to check, 0 when done (or never started).</summary>
    private JsonObject SelfCheckState()
    {
        int done = _selfCheckStarted is { } t ? Math.Min(SelfCheckModules, (int)((DateTime.UtcNow - t).TotalMilliseconds / 250)) : 0;
        var modules = new JsonArray(Enumerable.Range(1, done).Select(i => (JsonNode?)new JsonObject { ["moduleId"] = i, ["moduleState"] = ModuleFails(i) ? 1 : 0 }).ToArray());
        return new JsonObject
        {
            ["checkTime"] = (_selfCheckStarted ?? S.NowUtc).ToString("yyyy-MM-dd HH:mm:ss"), ["completedCheckNum"] = done,
            ["totalCheckNum"] = SelfCheckModules, ["moduleResultList"] = modules, ["state"] = _selfCheckStarted != null && done < SelfCheckModules ? 1 : 0,
        };
    }

    /// <summary>What each module checks (state 0 passes, 1 fails): 1 the screen is on, 2 the storage is not full,
    /// 3 a wired port has an address, 4 the current video source is linked.</summary>
    private bool ModuleFails(int module) => module switch
    {
        1 => Num(S.GetSetting(V1 + "/screen/power/display/control"), "state") == 3,
        2 => S.FilePaths.Sum(p => (long)(S.GetFile(p)?.Length ?? 0)) >= server.StorageBytes,
        3 => (Member(S.GetSetting(V1 + "/network/ethernet"), "ethernets") as JsonArray ?? []).All(e => Str(e, "ip").Length == 0 && !Bool(e, "dhcp")),
        _ => Member(S.GetSetting(V1 + "/video/source/list"), "videoSourceList") is JsonArray list
             && list.FirstOrDefault(v => Num(v, "sourceNum") == Num(S.GetSetting(V1 + "/video/source/list"), "currentSource")) is { } current
             && !Bool(current, "linkStatus"),
    };

    /// <summary>The finished check's report, written once as a small PDF on the terminal's storage.</summary>
    private HttpResponse SelfCheckReport()
    {
        var state = SelfCheckState();
        if (_selfCheckStarted == null || state["state"]!.GetValue<int>() != 0) return Fail(NotFound, "no finished self-check");
        if (_selfCheckReport.Length == 0)
        {
            _selfCheckReport = $"/sdcard/selfcheck/report_{S.NowUtc:yyyyMMddHHmmss}.pdf";
            string text = $"%PDF-1.4\n% self-check {S.Sn} {state["checkTime"]}: {Enumerable.Range(1, SelfCheckModules).Count(m => !ModuleFails(m))}/{SelfCheckModules} modules passed\n%%EOF\n";
            S.PutFile(_selfCheckReport, Encoding.ASCII.GetBytes(text));
        }
        return Reply(new JsonObject { ["checkResult"] = new JsonObject { ["checkResult"] = state, ["pdfPath"] = _selfCheckReport }, ["pdfPath"] = _selfCheckReport });
    }

    // ---------------------------------------------------------------- publish and programs

    private readonly Dictionary<string, JsonObject> _transfers = new();

    private HttpResponse StartTransfer(HttpRequest req)
    {
        var body = Value(req);
        var solution = Member(body, "solutions");
        string name = Str(solution, "name");
        string identifier = Str(solution, "identifier");
        if (name.Length == 0 || name.All(c => !char.IsLetterOrDigit(c)))
            return Fail(NameNotAllowed, "program name must hold a letter or digit");
        if (identifier.Length == 0) identifier = Guid.NewGuid().ToString("N");

        long need = (long)((Num(body, "totalSize") ?? 0) + (Num(body, "totalMediaSize") ?? 0));
        long used = S.FilePaths.Sum(p => (long)(S.GetFile(p)?.Length ?? 0));
        long available = server.StorageBytes - used;
        string uploadUrl = $"{TerminalState.UploadDir}/{identifier}";
        string mediaUrl = $"{TerminalState.UploadDir}/media";
        // The reply lists the media the terminal still lacks; the others need not be sent again.
        var missing = new JsonArray();
        if (Member(body, "checkFiles") is JsonArray asked)
        {
            foreach (var f in asked.Select(n => n?.ToString() ?? ""))
                if (f.Length > 0 && S.GetFile($"{mediaUrl}/{f}") == null) missing.Add(f);
        }
        lock (_transfers) _transfers[identifier] = new JsonObject { ["name"] = name, ["uploadUrl"] = uploadUrl };
        S.AddLog($"transfer start {name} ({need} bytes)");
        // A publish that does not fit raises the storage alarm (device alarm, detail 101) with the space left in MB.
        if (need > available)
            S.AddAlarmRecord(1, 1, 101, new JsonArray(new JsonObject { ["currentData"] = new JsonObject { ["value"] = available / (1024 * 1024), ["unit"] = "M" } }).ToJsonString());
        return Reply(new JsonObject
        {
            ["error"] = need <= available ? "" : "not enough space",
            ["canTranster"] = need <= available,
            ["errorCode"] = 0,
            ["uploadMediaUrl"] = mediaUrl + "/",
            ["appliedInfos"] = new JsonObject { ["identifier"] = identifier, ["name"] = name, ["uploadUrl"] = uploadUrl },
            ["directoryInfos"] = new JsonArray(new JsonObject
            {
                ["type"] = "LOCAL", ["directoryUrl"] = mediaUrl, ["totalSize"] = server.StorageBytes,
                ["availableSize"] = available, ["reserveSize"] = 0, ["criticalSize"] = 0,
            }),
            ["checkFiles"] = missing,
        });
    }

    private HttpResponse EndTransfer(HttpRequest req)
    {
        var body = Value(req);
        var confirmed = Member(body, "confirmedInfos");
        string identifier = Str(confirmed, "identifier");
        JsonObject? transfer;
        lock (_transfers) _transfers.TryGetValue(identifier, out transfer);
        if (transfer == null) return Fail(NotFound, "no transfer started for " + identifier);
        string planList = Str(confirmed, "planListUrl");
        if (planList.Length == 0 || S.GetFile(planList) == null)
            return Reply(new JsonObject { ["errorType"] = -1, ["errorStr"] = "plan list not uploaded: " + planList });

        bool playNow = Bool(body, "playImmediately");
        var program = new JsonObject
        {
            ["identifier"] = identifier,
            ["name"] = Str(confirmed, "name").Length > 0 ? Str(confirmed, "name") : transfer["name"]?.ToString(),
            ["planListUrl"] = planList,
            ["thumbnailUrl"] = Str(confirmed, "thumbnailUrl"),
            ["type"] = Member(confirmed, "type")?.DeepClone(),
            ["programBaseInfo"] = Member(confirmed, "programBaseInfo")?.DeepClone(),
            ["uploadUrl"] = transfer["uploadUrl"]?.ToString(),
            ["createTime"] = S.NowUtc.ToString("yyyy-MM-dd HH:mm:ss"),
            ["programType"] = "program",
        };
        S.AddProgram(program);
        lock (_transfers) _transfers.Remove(identifier);
        S.AddLog($"program published {program["name"]}");
        if (playNow)
        {
            S.PlayingIdentifier = identifier;
            S.PlayState = "playing";
            var info = PlayingInfo();
            server.Push("play_event", info);
            WritePlayLog(info);
        }
        return Reply(new JsonObject { ["errorType"] = 0, ["errorStr"] = "" });
    }

    /// <summary>A program record as the list reports it: its id is the identifier the publish stored, its status whether it plays.</summary>
    private JsonObject WithStatus(JsonObject p)
    {
        p["id"] = p["identifier"]?.ToString();
        p["statusCode"] = p["identifier"]?.ToString() == S.PlayingIdentifier && S.PlayState == "playing" ? 1 : 0;
        return p;
    }

    private HttpResponse ProgramPage(HttpRequest req)
    {
        var all = S.Programs;
        int pageSize = int.TryParse(req.Param("pageSize", "size"), out var ps) && ps > 0 ? ps : Math.Max(all.Count, 1);
        int pageNo = int.TryParse(req.Param("pageNo", "page", "pageNum"), out var pn) && pn > 0 ? pn : 1;
        var page = all.Skip((pageNo - 1) * pageSize).Take(pageSize).Select(p => (JsonNode?)WithStatus(p)).ToArray();
        return Reply(new JsonObject { ["total"] = all.Count, ["programInfos"] = new JsonArray(page) });
    }

    private HttpResponse ProgramDetail(HttpRequest req)
    {
        string id = req.Param("id", "identifier");
        var program = S.Programs.FirstOrDefault(p => p["identifier"]?.ToString() == id);
        if (program == null) return Fail(NotFound, "no such program: " + id);
        var plan = S.GetFile(program["planListUrl"]?.ToString() ?? "");
        if (plan != null)
        {
            try { program["planList"] = JsonNode.Parse(plan); }
            catch (JsonException) { program["planList"] = Encoding.UTF8.GetString(plan); }
        }
        // Where the program lies: its folder, its plan files, and where each media file its playlists name is kept.
        string media = $"{TerminalState.UploadDir}/media", folder = program["uploadUrl"]?.ToString() ?? "";
        var playlists = (Member(program["planList"], "playlists") as JsonArray ?? []).Select(p => Str(p, "fileName")).ToList();
        var names = new HashSet<string>();
        foreach (var file in playlists.Select(p => S.GetFile($"{folder}/{p}")).OfType<byte[]>())
        {
            try { DataSources(JsonNode.Parse(file), names); }
            catch (JsonException) { }
        }
        program["source"] = folder;
        program["programFiles"] = new JsonObject { ["planlist"] = program["planListUrl"]?.ToString(), ["playlists"] = new JsonArray([.. playlists.Select(p => (JsonNode?)new JsonObject { ["fileName"] = p })]) };
        program["mediaPathList"] = new JsonArray([.. names.Select(n => (JsonNode?)new JsonObject { ["folderPath"] = media, ["fileName"] = n })]);
        return Reply(WithStatus(program));
    }

    private static void DataSources(JsonNode? node, HashSet<string> names)
    {
        if (node is JsonArray items)
        {
            foreach (var item in items) DataSources(item, names);
        }
        else if (node is JsonObject o)
        {
            foreach (var (k, v) in o)
            {
                if (k == "dataSource" && v is JsonValue && v.ToString() is { Length: > 0 } name && !name.Contains("://")) names.Add(name);
                else DataSources(v, names);
            }
        }
    }

    private HttpResponse ProgramCount()
    {
        var all = S.Programs;
        int schedules = all.Count(p => Bool(p["programBaseInfo"], "isSchedule"));
        return Reply(new JsonObject
        {
            ["allCount"] = all.Count,
            ["programCount"] = all.Count - schedules,
            ["scheduleCount"] = schedules,
            ["partialUpdateCount"] = 0,
        });
    }

    private HttpResponse DeletePrograms(HttpRequest req)
    {
        var solutions = Member(Value(req), "solutions") as JsonArray ?? new JsonArray();
        var ids = solutions.Select(s => Str(s, "identifier")).Where(s => s.Length > 0).ToHashSet();
        var names = solutions.Select(s => Str(s, "name")).Where(s => s.Length > 0).ToHashSet();
        Func<JsonObject, bool> named = p => ids.Contains(p["identifier"]?.ToString() ?? "") || names.Contains(p["name"]?.ToString() ?? "");
        var gone = S.Programs.Where(named).Select(p => p["name"]?.ToString()).ToList();
        int removed = S.RemovePrograms(named);
        if (removed == 0) return Fail(NotFound, "no such program");
        S.AddLog($"{removed} program(s) deleted");
        foreach (var name in gone) S.AddOperationRecord(107, 13, 8001, 3000, new JsonObject { ["PlayName"] = name });
        return Reply(new JsonObject { ["deleted"] = removed });
    }

    /// <summary>All media, or only media no program's plan list names.</summary>
    private HttpResponse ClearMedia(bool unusedOnly)
    {
        string mediaDir = $"{TerminalState.UploadDir}/media/";
        var plans = S.Programs.Select(p => S.GetFile(p["planListUrl"]?.ToString() ?? "")).Where(b => b != null)
            .Select(b => Encoding.UTF8.GetString(b!)).ToList();
        int removed = 0;
        foreach (var file in S.FilePaths.Where(f => f.StartsWith(mediaDir, StringComparison.Ordinal)))
        {
            string name = file[mediaDir.Length..];
            if (unusedOnly && plans.Any(p => p.Contains(name, StringComparison.Ordinal))) continue;
            if (S.DeleteFile(file)) removed++;
        }
        S.AddLog($"{removed} media file(s) cleared");
        S.AddOperationRecord(107, 14, unusedOnly ? 8004 : 8003, 3000);
        return Reply(new JsonObject { ["deleted"] = removed });
    }

    private HttpResponse CompressProgram(HttpRequest req)
    {
        var value = Value(req);
        string id = Str(value, "identifier");
        var program = S.Programs.FirstOrDefault(p => p["identifier"]?.ToString() == id);
        if (program == null) return Fail(NotFound, "no such program: " + id);
        string folder = TerminalState.NormalizePath(program["uploadUrl"]?.ToString() ?? "") + "/";
        string target = Str(value, "path");
        if (target.Length == 0) target = "/sdcard/compress";
        string zipPath = $"{TerminalState.NormalizePath(target).TrimEnd('/')}/{id}.zip";
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            foreach (var file in S.FilePaths.Where(f => f.StartsWith(folder, StringComparison.Ordinal)))
            {
                using var entry = zip.CreateEntry(file[folder.Length..]).Open();
                entry.Write(S.GetFile(file));
            }
        }
        S.PutFile(zipPath, ms.ToArray());
        server.Push("program_compress_status", new JsonObject { ["identifier"] = id, ["absolutePath"] = zipPath, ["progress"] = 100 });
        return Reply(new JsonObject { ["absolutePath"] = zipPath });
    }

    private HttpResponse UpdateFont(HttpRequest req)
    {
        var fonts = Member(Value(req), "fonts") as JsonArray;
        if (fonts == null || fonts.Count == 0) return Fail(BadRequest, "fonts missing");
        var support = S.GetSetting(V1 + "/font/support") as JsonObject ?? new JsonObject();
        var list = support["supportFonts"] as JsonArray ?? new JsonArray();
        string fontDir = Str(S.GetSetting(V1 + "/font/path"), "fontPath");
        foreach (var font in fonts)
        {
            string name = Str(font, "name");
            string file = (Member(font, "file") as JsonArray)?.FirstOrDefault()?.ToString() ?? "";
            var bytes = S.GetFile($"{fontDir}/{file}");
            if (bytes == null) return Fail(NotFound, "font file not uploaded: " + file);
            list.Add(new JsonObject { ["name"] = name, ["size"] = bytes.Length });
        }
        support["supportFonts"] = list;
        S.SetSetting(V1 + "/font/support", support);
        return Reply(null);
    }

    // ---------------------------------------------------------------- files

    private static string RemotePath(HttpRequest req)
    {
        string p = req.Param("remotePath", "path", "filePath", "url", "romatePath", "fileName");
        if (p.Length == 0) p = req.Header("remotePath");
        if (p.Length == 0) p = req.Header("path");
        return p;
    }

    private HttpResponse Upload(HttpRequest req)
    {
        string remote = RemotePath(req);
        byte[] content = req.Body;
        if (req.IsMultipart)
        {
            if (req.Files.Count == 0) return Fail(BadRequest, "no file part");
            content = req.Files[0].Content;
            if (remote.Length == 0) remote = $"{TerminalState.UploadDir}/{req.Files[0].FileName}";
            else if (remote.EndsWith('/')) remote += req.Files[0].FileName;
        }
        if (remote.Length == 0) return Fail(BadRequest, "remote path missing");
        S.PutFile(remote, content);
        S.AddLog($"file stored {TerminalState.NormalizePath(remote)} ({content.Length} bytes)");
        return Reply(new JsonObject { ["path"] = TerminalState.NormalizePath(remote) });
    }

    private HttpResponse Download(HttpRequest req)
    {
        string remote = RemotePath(req);
        var content = remote.Length == 0 ? null : S.GetFile(remote);
        return content == null ? Fail(NotFound, "no such file: " + remote) : HttpResponse.Bytes(content, ContentTypeOf(remote));
    }

    private HttpResponse FileMd5(HttpRequest req)
    {
        string remote = RemotePath(req);
        var content = S.GetFile(remote);
        return content == null ? Fail(NotFound, "no such file: " + remote) : Reply(JsonValue.Create(TerminalState.Md5Hex(content)));
    }

    private HttpResponse DeleteFile(string remote)
    {
        if (remote.Length == 0 || !S.DeleteFile(remote)) return Fail(NotFound, "no such file: " + remote);
        S.AddLog("file deleted " + TerminalState.NormalizePath(remote));
        return Reply(null);
    }

    private HttpResponse StoragePath(HttpRequest req)
    {
        string name = req.Param("fileName");
        string md5 = req.Param("fileMd5");
        var content = name.Length == 0 ? null : S.GetFile($"{TerminalState.UpgradeDir}/{name}");
        bool exists = content != null && (md5.Length == 0 || TerminalState.Md5Hex(content).Equals(md5, StringComparison.OrdinalIgnoreCase));
        return Reply(new JsonObject { ["storageDir"] = TerminalState.UpgradeDir, ["isExist"] = exists });
    }

    // ---------------------------------------------------------------- upgrade

    /// <summary>
    /// The package description (package_description.json: PkgVersion, CommonSupportProducts, Size) checked
    /// against this terminal: message "1013" when the storage left is smaller than the package, 400 when
    /// the package names products and not this one, else true.
    /// </summary>
    private HttpResponse VerifyUpgrade(HttpRequest req)
    {
        var value = Value(req);
        if (value == null) return Fail(BadRequest, "upgrade package info missing");
        long free = server.StorageBytes - S.FilePaths.Sum(p => (long)(S.GetFile(p)?.Length ?? 0));
        if ((Num(value, "Size") ?? 0) > free) return Fail(BadRequest, "1013");
        var products = (Member(value, "CommonSupportProducts") as JsonArray ?? []).Select(p => p?.ToString()).ToList();
        if (products.Count > 0 && !products.Contains(S.ProductName)) return Fail(BadRequest, "package is not for " + S.ProductName);
        return Reply(true);
    }

    /// <summary>Each task names an uploaded package (sourcePath, optional md5 and version); all must be present.</summary>
    private HttpResponse LocalUpgrade(HttpRequest req)
    {
        var tasks = Member(Value(req), "tasks") as JsonArray;
        if (tasks == null || tasks.Count == 0) return Fail(BadRequest, "tasks missing");
        if (S.UpgradeStatus == "upgrading") return Fail(OtaUpgrading, "an upgrade is running");
        string version = "";
        var first = tasks[0];
        if (Str(first, "packageType") == "ApkInstall")
        {
            // An app package is installed (named by its file) rather than flashed; the terminal does not reboot.
            if (S.GetFile(Str(first, "sourcePath")) == null) return Fail(NotFound, "upgrade file not found: " + Str(first, "sourcePath"));
            S.InstallApp(Path.GetFileNameWithoutExtension(Str(first, "sourcePath")), Str(first, "version"), Bool(first, "startupAfterInstalled"));
            return Reply(null);
        }
        foreach (var task in tasks)
        {
            string source = Str(task, "sourcePath");
            var content = S.GetFile(source);
            if (content == null) return Fail(NotFound, "upgrade file not found: " + source);
            string md5 = Str(task, "md5");
            if (md5.Length > 0 && !md5.Equals(TerminalState.Md5Hex(content), StringComparison.OrdinalIgnoreCase))
                return Fail(BadRequest, "md5 mismatch for " + source);
            if (Str(task, "version").Length > 0) version = Str(task, "version");
        }
        // online 10000, local 10001, downgrade 10002
        S.AddOperationRecord(109, 10, Bool(first, "isOnlineUpgrade") ? 10000 : Str(first, "updateType") == "DEMOTE" ? 10002 : 10001, 3000);
        RunUpgrade(version);
        return Reply(null);
    }

    private HttpResponse DetectOtaVersion()
    {
        var package = S.OtaPackage;
        return package == null ? Fail(NoUpgradePackage, "no upgrade package found") : Reply(package.DeepClone());
    }

    private HttpResponse StartOta(HttpRequest req)
    {
        if (S.OtaPackage == null) return Fail(NoUpgradePackage, "no upgrade package found");
        if (S.UpgradeStatus == "upgrading") return Fail(OtaUpgrading, "an upgrade is running");
        RunUpgrade(S.OtaPackage["version"]?.ToString() ?? "");
        S.AddOperationRecord(109, 10, 10000, 3000);
        return new HttpResponse
        {
            Body = Encoding.UTF8.GetBytes(new JsonObject
            {
                ["code"] = Ok, ["message"] = "success", ["des"] = "success", ["msg"] = "success",
                ["data"] = new JsonObject { ["code"] = Ok, ["des"] = "success", ["msg"] = "success" },
            }.ToJsonString(Plain)),
        };
    }

    private JsonObject UpgradeState() => new()
    {
        ["status"] = 0, // the query result code; stage and progress tell the upgrade
        ["stage"] = S.UpgradeStatus switch { "upgrading" => S.UpgradeProgress < 50 ? 1 : 2, "done" => 3, _ => 0 },
        ["progress"] = S.UpgradeProgress,
        ["state"] = S.UpgradeStatus,
        ["version"] = S.SystemVersion,
    };

    /// <summary>Progress in four steps over UpgradeDuration, each pushed as upgrade_status; then the new version and a reboot.</summary>
    private void RunUpgrade(string version)
    {
        S.UpgradeStatus = "upgrading";
        S.UpgradeProgress = 0;
        S.AddLog("upgrade started " + version);
        server.Push("upgrade_status", UpgradeState());
        _ = Task.Run(async () =>
        {
            for (int progress = 25; progress <= 100; progress += 25)
            {
                await Task.Delay(server.UpgradeDuration / 4).ConfigureAwait(false);
                S.UpgradeProgress = progress;
                if (progress == 100)
                {
                    if (version.Length > 0) S.SystemVersion = version.StartsWith('V') ? version : "V" + version;
                    S.UpgradeStatus = "done";
                    S.Reboot("upgrade");
                }
                server.Push("upgrade_status", UpgradeState());
            }
        });
    }

    // ---------------------------------------------------------------- logs

    private HttpResponse ZipRunningLog()
    {
        string stamp = S.NowUtc.ToString("yyyyMMddHHmmss");
        string text = string.Join("\n", S.RunningLog) + "\n";
        _lastRunningText = $"{TerminalState.RunningLogDir}/running.log";
        _lastRunningZip = $"{TerminalState.RunningLogDir}/running_{stamp}.zip";
        S.PutFile(_lastRunningText, Encoding.UTF8.GetBytes(text));
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using var entry = new StreamWriter(zip.CreateEntry("running.log").Open());
            entry.Write(text);
        }
        S.PutFile(_lastRunningZip, ms.ToArray());
        return Reply(new JsonObject { ["generalUrl"] = _lastRunningText, ["zipUrl"] = _lastRunningZip, ["path"] = _lastRunningZip });
    }

    private JsonObject ZipCheck() => new()
    {
        ["result"] = _lastRunningZip.Length > 0 && S.GetFile(_lastRunningZip) != null,
        ["zipping"] = false,
        ["generalUrl"] = _lastRunningText,
        ["zipUrl"] = _lastRunningZip,
    };

    /// <summary>
    /// One page of operation or alarm records: startTime/endTime (ms) bound the timestamps, the sort
    /// parameter orders them (DESC by default), page/pageSize pick the page.
    /// </summary>
    private static JsonObject LogRecords(HttpRequest req, IReadOnlyList<JsonObject> all, string sortParam)
    {
        long from = long.TryParse(req.Param("startTime"), out var f) ? f : long.MinValue;
        long to = long.TryParse(req.Param("endTime"), out var t) ? t : long.MaxValue;
        var records = all.Where(r => (long)r["timestamp"]! >= from && (long)r["timestamp"]! <= to).ToList();
        if (!req.Param(sortParam).Equals("ASC", StringComparison.OrdinalIgnoreCase)) records.Reverse();
        int pageSize = int.TryParse(req.Param("pageSize", "size"), out var ps) && ps > 0 ? ps : 20;
        int page = int.TryParse(req.Param("page", "pageNo", "pageNum"), out var pn) && pn > 0 ? pn : 1;
        return new JsonObject
        {
            ["currentPage"] = page,
            ["totalPages"] = (records.Count + pageSize - 1) / pageSize,
            ["totalCount"] = records.Count,
            ["pageSize"] = pageSize,
            ["records"] = new JsonArray([.. records.Skip((page - 1) * pageSize).Take(pageSize)]),
        };
    }

    // ---------------------------------------------------------------- traffic-sign commands

    private const string PartialUpdateDir = "/sdcard/partial";

    /// <summary>Partial update {index, operation Send|Remove, content base64}: one file a slot.</summary>
    private HttpResponse PartialUpdate(JsonNode? v)
    {
        var path = $"{PartialUpdateDir}/{Str(v, "index")}";
        if (Str(v, "operation") == "Remove") return S.DeleteFile(path) ? Reply(null) : Fail(NotFound, "no partial update at " + path);
        S.PutFile(path, Convert.FromBase64String(Str(v, "content")));
        return Reply(null);
    }

    private byte[] _publicSdk = [0, 0, 0, 0, 0, 0, 0];
    private byte _protocol;
    private byte _encryption;
    private byte[] _encryptionKey = new byte[8];

    /// <summary>A traffic command and its answer, both also sent to the real-time log while diagnostics are on.</summary>
    internal byte[] Traffic(byte[] q)
    {
        server.RealTimeLog.Frame(q, received: true);
        byte[] answer = Answer(q);
        server.RealTimeLog.Frame(answer, received: false);
        return answer;
    }

    /// <summary>
    /// Diagnostics (34 / 35), public server (set 0 / get 2), switching protocol (set 4 / get 6) and encryption (set 0x70, get 0xEF 12 1):
    /// a set answers its opcode + 1 and 1 (0 when refused), a get answers what was set.
    /// </summary>
    private byte[] Answer(byte[] q)
    {
        switch (q.Length == 0 ? -1 : q[0])
        {
            // Diagnostics on (34 ip[4] port lo,hi): connect back there and send the traffic commands and answers; answered
            // 34 1, or 34 0 when that address cannot be reached. Diagnostics off (35) ends it: 35 1.
            case 34 when q.Length == 7: return [34, (byte)(server.RealTimeLog.Start(new System.Net.IPAddress(q[1..5]), q[5] | q[6] << 8) ? 1 : 0)];
            case 35: server.RealTimeLog.Stop(); return [35, 1];
            case 0 when q.Length == 8: _publicSdk = q[1..]; return [1, 1];
            // Read back as the device code parses it: mode, the IP low byte first, the port, two spare bytes.
            case 2: return [3, _publicSdk[0], _publicSdk[4], _publicSdk[3], _publicSdk[2], _publicSdk[1], _publicSdk[5], _publicSdk[6], 0, 0];
            case 4 when q.Length == 2: _protocol = q[1]; return [5, 1];
            case 6: return [7, _protocol];
            // 0x70 mode 0 password 0x91 0x21 new key(8) 0x91 0x21 old key(8); leaving an encrypted mode needs the old key.
            case 0x70 when q.Length >= 23:
                if (_encryption != 0 && !q[^8..].SequenceEqual(_encryptionKey)) return [0x71, 0];
                _encryption = q[1];
                _encryptionKey = q[^18..^10];
                return [0x71, 1];
            // The terminal reports modes above 1 one higher.
            case 0xEF when q.Length == 4 && q[1] == 12: return [0xEF, 12, 1, (byte)(_encryption > 1 ? _encryption + 1 : _encryption)];
            // File name list of a file type: the partial-update slots in use (type 1) as a JSON array; other types hold none here.
            case 185 when q.Length == 2:
                var slots = q[1] == 1 ? S.FilePaths.Where(f => f.StartsWith(PartialUpdateDir + "/", StringComparison.Ordinal)).Select(f => f[(PartialUpdateDir.Length + 1)..]).ToArray() : [];
                return [185, .. Encoding.UTF8.GetBytes(JsonSerializer.Serialize(slots))];
            default: throw new FormatException("unknown traffic command");
        }
    }
}
