// Stand-in for the LED display terminal (a device, not rebuilt): everything the terminal keeps —
// identity, account, settings by gateway path, stored files, programs, clock, logs and upgrade.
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
    public string SystemVersion { get; set; } = "V5.0.0";
    public string Mac { get; set; } = "02:00:00:00:00:01";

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
        Seed("/terminal/core/v1/calrano/bind", new JsonObject { ["bind"] = false, ["serverUrl"] = "" });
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

    public IReadOnlyList<string> RunningLog
    {
        get { lock (_lock) return _runningLog.ToList(); }
    }

    public void ClearLog()
    {
        lock (_lock) _runningLog.Clear();
    }
}
