// Stand-in for the LED display terminal (a device, not rebuilt): everything the terminal keeps —
// identity, capabilities, account, settings by gateway path, stored files, programs, installed apps,
// clock, logs (running, operation and alarm records) and upgrade.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace TerminalStandIn;

public sealed class TerminalState
{
    private readonly object _lock = new();
    private readonly Dictionary<string, JsonNode?> _settings = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, byte[]> _files = new(StringComparer.Ordinal);
    private readonly List<JsonObject> _programs = new();
    private readonly List<string> _runningLog = new();
    private readonly Dictionary<string, string> _tokens = new(StringComparer.Ordinal);
    private readonly List<JsonObject> _operationRecords = new();
    private readonly List<JsonObject> _alarmRecords = new();

    // ---- identity (what discovery and /version report) ----
    public string Sn { get; set; } = "STANDIN0000000001";
    public string ProductName { get; set; } = "StandIn-LED";
    public string Platform { get; set; } = "standin";
    public int ModelId { get; set; } = 1;
    public string AliasName { get; set; } = "standin-terminal";
    /// <summary>Key part of the terminal's FTP password (device code: last 8 of SN + "@" + key).</summary>
    public string Key { get; set; } = "standin";
    public int ScreenWidth { get; set; } = 1920;
    public int ScreenHeight { get; set; } = 1080;
    /// <summary>Firmware version as the terminal writes it: "V" + two digits a part + "CN" + build (V050000CN0001 = 5.0.0 build 0001).</summary>
    public string SystemVersion { get; set; } = "V050000CN0001";
    public string Mac { get; set; } = "02:00:00:00:00:01";
    /// <summary>Wi-Fi networks the terminal's scan finds (network/wifi/list), and the one it is connected to.</summary>
    public List<(string Ssid, string Security, int Level)> WifiNetworks { get; } = [("standin-wifi", "WPA2", -45), ("standin-guest", "NONE", -70)];
    public string WifiConnectedSsid { get; set; } = "";

    /// <summary>LED output ports of the sending card (monitor/ledport/state lists one entry a port).</summary>
    public int LedPortCount { get; set; } = 2;

    /// <summary>
    /// The capability set support/function/config answers (its config_info): the flags the program
    /// checks before it offers a job. Change one with SetCapability("Traffic.Monitoring_Control", false).
    /// Traffic.Protocol_Debugging makes it a traffic-sign terminal (own publish format and pages), so it starts off.
    /// </summary>
    public JsonObject Capabilities { get; } = new()
    {
        ["REBOOT"] = true, ["SCREENPOWER"] = true, ["SCREENSHOT"] = true, ["TIMEZONE"] = true,
        ["POWER"] = true, ["RELAYPOWER"] = true, ["COLORTEMPERATURE"] = true, ["PLAYLOG"] = true,
        ["UPDATE"] = true, ["UpgradeForOta"] = true, ["HttpServer"] = true, ["DISPLAYCONTROL"] = true,
        ["VIDEO_SOURCE_SWITCH"] = true, ["CARE"] = true, ["CALRANO"] = true, ["ZipRunningLog"] = true,
        ["Screenshots"] = new JsonObject { ["IsSupport"] = true },
        ["SelfCheck"] = true, ["DEMOTEOS"] = true, ["UpgProgressForOffline"] = true,
        ["ScreenConfig"] = new JsonObject { ["IsSupport"] = true },
        ["Monitoring"] = new JsonObject { ["IsSupport"] = true, ["HistoryRecord"] = true },
        ["Traffic"] = new JsonObject { ["Monitoring_Control"] = true, ["Protocol_Debugging"] = false },
        ["ConfigParam"] = new JsonObject { ["IsSupportBackAndRecover"] = true },
        ["PlayManager"] = new JsonObject { ["IsSupport"] = true, ["ProgramListManager"] = true, ["ProgramImport"] = true },
    };

    /// <summary>Sets a capability flag by its dotted path, e.g. "Monitoring.HistoryRecord".</summary>
    public void SetCapability(string path, bool value)
    {
        var parts = path.Split('.');
        JsonObject node = Capabilities;
        foreach (var part in parts[..^1])
        {
            if (node[part] is not JsonObject child) node[part] = child = new JsonObject();
            node = child;
        }
        node[parts[^1]] = value;
    }

    // ---- account ----
    public string UserName { get; set; } = "admin";
    public string Password { get; set; } = "123456";

    // ---- runtime ----
    public int RebootCount { get; private set; }
    public DateTime BootTimeUtc { get; private set; } = DateTime.UtcNow;
    /// <summary>Terminal clock minus the host clock; set by a time write.</summary>
    public TimeSpan ClockOffset { get; set; }
    public string TimeZone { get; set; } = "UTC";
    public int LoginFailures { get; private set; }

    /// <summary>Local upgrade / OTA progress as the upgrade status endpoints and the upgrade_status topic report it.</summary>
    public string UpgradeStatus { get; set; } = "idle";
    public int UpgradeProgress { get; set; }
    /// <summary>OTA package the terminal would find on its cloud (null = none); tests or the CLI set it.</summary>
    public JsonObject? OtaPackage { get; set; }

    /// <summary>Identifier of the program on screen and its state (playing, paused, stopped).</summary>
    public string PlayingIdentifier { get; set; } = "";
    public string PlayState { get; set; } = "stopped";

    public const string RunningLogDir = "/sdcard/logs";
    public const string UploadDir = "/sdcard/program";
    public const string UpgradeDir = "/sdcard/upgrade";
    public const string PlayLogDir = "/sdcard/play_log";
    public const string ScreenshotDir = "/sdcard/screenshot";

    public TerminalState()
    {
        // What the screen shows before anyone changes it.
        Seed("/terminal/core/v1/brightness", new JsonObject { ["ratio"] = 100.0 });
        Seed("/terminal/core/v1/brightness/mode", new JsonObject { ["mode"] = 0 });
        Seed("/terminal/core/v2/brightness/mode", new JsonObject { ["mode"] = 0 });
        Seed("/terminal/core/v1/color-temperature", new JsonObject { ["colorTemperature"] = 6500 });
        Seed("/terminal/core/v1/color-temperature/range", new JsonObject { ["minValue"] = 2000, ["maxValue"] = 10000 });
        Seed("/terminal/core/v1/screen/power/display/control", new JsonObject { ["state"] = 0 });
        Seed("/terminal/core/v1/power/relay", new JsonObject
        {
            ["relayStatus"] = new JsonArray(
                new JsonObject { ["name"] = "Power", ["status"] = 1, ["powerIndex"] = 0 },
                new JsonObject { ["name"] = "Standby", ["status"] = 0, ["powerIndex"] = 1 }),
        });
        Seed("/terminal/core/v1/power/mode", new JsonObject { ["mode"] = 0 });
        // Time correction: no time source until one is chosen (the time page reads this before it writes it).
        Seed("/terminal/core/v1/time/correct", new JsonObject
        {
            ["type"] = "NET_TIMING", ["enable"] = false,
            ["ntp"] = new JsonObject { ["enable"] = false, ["server"] = "" }, ["gps"] = new JsonObject { ["enable"] = false },
        });
        Seed("/terminal/core/v1/power/function", new JsonObject
        {
            ["funStatusInfos"] = new JsonArray(new JsonObject
            {
                ["connectIndex"] = 0, ["portIndex"] = 0,
                ["powesrInfo"] = new JsonArray(new JsonObject { ["powerIndex"] = 0, ["type"] = "POWER", ["powerName"] = "power1", ["status"] = 0 }),
            }),
        });
        // A 4G module with a physical SIM card, connected.
        Seed("/terminal/core/v1/network/mobile/module", new JsonObject
        {
            ["imei"] = "860000000000001", ["model"] = "StandIn-4G", ["version"] = "1.0", ["isSupportSoftSim"] = false, ["moduleType"] = 1,
        });
        Seed("/terminal/core/v1/network/mobile/hardware/state", new JsonObject { ["enable"] = true });
        Seed("/terminal/core/v1/network/mobile/sim", new JsonObject { ["simMode"] = 2 });
        Seed("/terminal/core/v1/network/mobile/config", new JsonObject
        {
            ["basicConfigs"] = new JsonObject { ["mobileData"] = true, ["dataRoaming"] = false, ["enable4G"] = true },
            ["advanced"] = new JsonObject { ["networkType"] = 0, ["APN"] = new JsonObject { ["providerName"] = "" } },
        });
        Seed("/terminal/core/v1/network/mobile/apn", new JsonObject { ["APNs"] = new JsonArray() });
        Seed("/terminal/core/v1/network/mobile/flight", new JsonObject { ["enable"] = false });
        Seed("/terminal/core/v1/network/mobile/status", new JsonObject { ["mobileNetState"] = 1, ["netType"] = 4 });
        Seed("/terminal/core/v1/video/source", new JsonObject { ["source"] = 0 });
        Seed("/terminal/core/v1/video/source/list", new JsonObject
        {
            ["currentSource"] = 0,
            ["videoSourceList"] = new JsonArray(
                new JsonObject { ["name"] = "INTERNAL", ["sourceNum"] = 0, ["isInternalSource"] = true, ["linkStatus"] = true },
                new JsonObject { ["name"] = "HDMI", ["sourceNum"] = 1, ["isInternalSource"] = false, ["linkStatus"] = false }),
        });
        Seed("/terminal/core/v1/network/ethernet", new JsonObject
        {
            ["ethernets"] = new JsonArray(new JsonObject
            {
                ["name"] = "eth0", ["dhcp"] = false, ["ip"] = "127.0.0.1", ["mask"] = "255.0.0.0",
                ["gateWay"] = "127.0.0.1", ["dns"] = new JsonArray("127.0.0.1"),
            }),
        });
        Seed("/terminal/core/v1/reboot/policy", new JsonObject
        {
            ["type"] = "REBOOT", ["executionType"] = "TIMING", ["reason"] = "", ["conditions"] = new JsonArray(),
        });
        Seed("/terminal/core/v1/screen/config", new JsonObject { ["width"] = ScreenWidth, ["height"] = ScreenHeight });
        Seed("/terminal/core/v1/calrano/bind", new JsonObject { ["isBind"] = false, ["baseUrl"] = "" });
        Seed("/terminal/core/v1/care/bind", new JsonObject { ["bind"] = false, ["serverUrl"] = "" });
        Seed("/terminal/core/v1/sys/log/properties", new JsonObject { ["level"] = "INFO", ["enable"] = true });
        Seed("/terminal/core/v1/font/support", new JsonObject { ["supportFonts"] = new JsonArray() });
        Seed("/terminal/core/v1/font/path", new JsonObject { ["fontPath"] = "/sdcard/fonts" });
        AddLog("boot");
    }

    private void Seed(string path, JsonNode value) => _settings[path] = value;

    // ---- settings: a value set under a gateway path is the value read back ----

    public JsonNode? GetSetting(string path)
    {
        lock (_lock) return _settings.TryGetValue(path, out var v) ? v?.DeepClone() : null;
    }

    public bool HasSetting(string path)
    {
        lock (_lock) return _settings.ContainsKey(path);
    }

    public void SetSetting(string path, JsonNode? value)
    {
        lock (_lock) _settings[path] = value?.DeepClone();
    }

    public bool RemoveSetting(string path)
    {
        lock (_lock) return _settings.Remove(path);
    }

    // ---- account ----

    public string? Login(string user, string password)
    {
        lock (_lock)
        {
            if (user != UserName || password != Password)
            {
                LoginFailures++;
                AddLog($"login refused for '{user}'");
                return null;
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _tokens[token] = user;
            AddLog($"login '{user}'");
            return token;
        }
    }

    public bool IsTokenValid(string token)
    {
        lock (_lock) return token.Length > 0 && _tokens.ContainsKey(token);
    }

    public IReadOnlyCollection<string> LoggedInUsers
    {
        get { lock (_lock) return _tokens.Values.Distinct().ToList(); }
    }

    public bool ChangePassword(string user, string oldPassword, string newPassword)
    {
        lock (_lock)
        {
            if (user != UserName || oldPassword != Password || string.IsNullOrEmpty(newPassword)) return false;
            Password = newPassword;
            // Every session signed in with the old password ends.
            _tokens.Clear();
            AddLog($"password changed for '{user}'");
            return true;
        }
    }

    // ---- files on the terminal's storage ----

    /// <summary>"sdcard\a.png", "/sdcard/a.png" and "sdcard/a.png" name the same file.</summary>
    public static string NormalizePath(string path) => "/" + path.Replace('\\', '/').Trim().TrimStart('/');

    public void PutFile(string path, byte[] content)
    {
        lock (_lock) _files[NormalizePath(path)] = content;
    }

    public byte[]? GetFile(string path)
    {
        lock (_lock) return _files.TryGetValue(NormalizePath(path), out var c) ? c : null;
    }

    public bool DeleteFile(string path)
    {
        lock (_lock) return _files.Remove(NormalizePath(path));
    }

    public IReadOnlyList<string> FilePaths
    {
        get { lock (_lock) return _files.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList(); }
    }

    public static string Md5Hex(byte[] content) => Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant();

    // ---- installed apps (tools/software/...): the player is a system app (appType 0); installed APKs are user apps (1) ----

    private readonly List<JsonObject> _apps = [new JsonObject { ["packageName"] = "standin.player", ["versionName"] = "1.0.0", ["versionCode"] = 1, ["appType"] = 0 }];
    private readonly HashSet<string> _runningApps = ["standin.player"];

    public IReadOnlyList<JsonObject> InstalledApps
    {
        get { lock (_lock) return _apps.Select(a => (JsonObject)a.DeepClone()).ToList(); }
    }

    public IReadOnlyList<JsonObject> RunningApps
    {
        get { lock (_lock) return _apps.Where(a => _runningApps.Contains(a["packageName"]!.ToString())).Select(a => (JsonObject)a.DeepClone()).ToList(); }
    }

    /// <summary>Installs (or replaces) a user app; started at once when asked.</summary>
    public void InstallApp(string packageName, string version, bool start)
    {
        lock (_lock)
        {
            _apps.RemoveAll(a => a["packageName"]?.ToString() == packageName);
            _apps.Add(new JsonObject { ["packageName"] = packageName, ["versionName"] = version, ["versionCode"] = _apps.Count + 1, ["appType"] = 1 });
            if (start) _runningApps.Add(packageName);
        }
        AddLog("app installed " + packageName);
    }

    /// <summary>run / stop / uninstall of an installed app; false when no such app (or, for uninstall, a system app).</summary>
    public bool ControlApp(string packageName, string action)
    {
        lock (_lock)
        {
            var app = _apps.FirstOrDefault(a => a["packageName"]?.ToString() == packageName);
            if (app == null || (action == "uninstall" && (int)app["appType"]! == 0)) return false;
            if (action == "run") _runningApps.Add(packageName);
            else _runningApps.Remove(packageName);
            if (action == "uninstall") _apps.Remove(app);
        }
        AddLog($"app {action} {packageName}");
        return true;
    }

    // ---- programs ----

    public IReadOnlyList<JsonObject> Programs
    {
        get { lock (_lock) return _programs.Select(p => (JsonObject)p.DeepClone()).ToList(); }
    }

    /// <summary>A program with the same identifier or name replaces the earlier one.</summary>
    public void AddProgram(JsonObject program)
    {
        lock (_lock)
        {
            string id = program["identifier"]?.ToString() ?? "";
            string name = program["name"]?.ToString() ?? "";
            _programs.RemoveAll(p => (id.Length > 0 && p["identifier"]?.ToString() == id) || (name.Length > 0 && p["name"]?.ToString() == name));
            _programs.Add((JsonObject)program.DeepClone());
        }
    }

    public int RemovePrograms(Func<JsonObject, bool> match)
    {
        lock (_lock)
        {
            int n = _programs.RemoveAll(p => match(p));
            if (_programs.All(p => p["identifier"]?.ToString() != PlayingIdentifier))
            {
                PlayingIdentifier = "";
                PlayState = "stopped";
            }
            return n;
        }
    }

    // ---- clock, reboot, log ----

    public DateTime NowUtc => DateTime.UtcNow + ClockOffset;

    public void Reboot(string reason)
    {
        lock (_lock)
        {
            RebootCount++;
            BootTimeUtc = DateTime.UtcNow;
            AddLog("reboot: " + reason);
        }
    }

    public void AddLog(string line)
    {
        lock (_lock) _runningLog.Add($"{DateTime.UtcNow + ClockOffset:yyyy-MM-dd HH:mm:ss} {line}");
    }

    /// <summary>
    /// One operation-log record for a call that changed the terminal: type/action/detail/subAction name
    /// the operation as the program's run-record table does, value holds its figures (result 1 = done, 0 = failed).
    /// </summary>
    public void AddOperationRecord(int type, int action, int detail, int subAction, JsonObject? value = null, bool done = true)
    {
        var record = NewRecord();
        record["recordType"] = 2;
        record["type"] = type;
        record["action"] = action;
        record["detail"] = detail;
        record["subAction"] = subAction;
        record["value"] = value?.ToJsonString() ?? "";
        record["result"] = done ? 1 : 0;
        lock (_lock) _operationRecords.Add(record);
    }

    /// <summary>One alarm record: type 1 device (detail = the monitor item) or 2 program; value holds the reading.</summary>
    public void AddAlarmRecord(int type, int action, int detail, string value)
    {
        var record = NewRecord();
        record["type"] = type;
        record["action"] = action;
        record["detail"] = detail;
        record["value"] = value;
        lock (_lock) _alarmRecords.Add(record);
    }

    private JsonObject NewRecord()
    {
        var now = NowUtc;
        return new JsonObject
        {
            ["timestamp"] = new DateTimeOffset(now).ToUnixTimeMilliseconds(),
            ["timezone"] = TimeZone,
            ["currentTime"] = (now + UtcOffset(now)).ToString("yyyy-MM-dd HH:mm:ss"),
            ["recordUuid"] = Guid.NewGuid().ToString(),
            ["cloudReportState"] = 0,
        };
    }

    public IReadOnlyList<JsonObject> OperationRecords
    {
        get { lock (_lock) return _operationRecords.Select(r => (JsonObject)r.DeepClone()).ToList(); }
    }

    public IReadOnlyList<JsonObject> AlarmRecords
    {
        get { lock (_lock) return _alarmRecords.Select(r => (JsonObject)r.DeepClone()).ToList(); }
    }

    /// <summary>Offset of the terminal's time zone (an IANA/system id, or "GMT+hh:mm"); 0 when it names no zone.</summary>
    public TimeSpan UtcOffset(DateTime utc)
    {
        if (TimeZoneInfo.TryFindSystemTimeZoneById(TimeZone, out var zone)) return zone.GetUtcOffset(utc);
        var m = System.Text.RegularExpressions.Regex.Match(TimeZone, @"^(?:GMT|UTC)([+-])(\d{1,2}):?(\d{2})?$");
        if (!m.Success) return TimeSpan.Zero;
        var offset = new TimeSpan(int.Parse(m.Groups[2].Value), m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0, 0);
        return m.Groups[1].Value == "-" ? -offset : offset;
    }

    public IReadOnlyList<string> RunningLog
    {
        get { lock (_lock) return _runningLog.ToList(); }
    }

    public void ClearLog()
    {
        lock (_lock) _runningLog.Clear();
    }
}
