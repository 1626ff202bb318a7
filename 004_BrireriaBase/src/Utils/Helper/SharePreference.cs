/*
 * Keeps string key/value settings in memory and mirrors them to a JSON file, with one shared
 * instance per file name. The constructor resolves the file path and loads any saved pairs.
 * Setters and RemoveValue change the in-memory dictionary first and then rewrite the whole file,
 * either in the background or, for SetValueSync, on the caller's thread. Readers never touch the
 * file and see only the dictionary.
 */
using Brireria.Base.Log;
using Config;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Brireria.Base.Utils.Helper;

public class SharePreference
{
    // 文件名和对应的 SP 实例
    private static readonly ConcurrentDictionary<string, SharePreference> _instances = new();

    /// <summary>
    /// Repeated calls with the same file name return the cached instance, so all callers of one
    /// file share its dictionary.
    /// </summary>
    public static SharePreference GetInstance(string fileName = "EvtavoSharePreference.json")
    {
        return _instances.GetOrAdd(fileName, key => new SharePreference(key));
    }

    private readonly string _filePath;

    private readonly ConcurrentDictionary<string, string> _keyValueDic = new();

    private readonly object _locker = new();

    protected SharePreference(string fileName)
    {
        _filePath = CommonFolderHelper.GetConfigPath(fileName, "SpConfig");
        // A file that can't be read or parsed is logged inside InitData, and the store starts with
        // whatever pairs were added before the failure.
        InitData();
    }

    /// <summary>
    /// Writes the whole dictionary each time, not just the changed key. The lock makes overlapping
    /// background and synchronous saves write the file one after another.
    /// </summary>
    private bool Save()
    {
        lock (_locker)
        {
            var str = JsonConvert.SerializeObject(_keyValueDic);
            FileManager.WriteToFile(_filePath, str);
        }
        return true;
    }

    public void SetValue(string key, string value)
    {
        _keyValueDic[key] = value;
        TaskAsyncHelper.Run<bool>(Save);
    }

    public void SetValueSync(string key, string value)
    {
        _keyValueDic[key] = value;
        Save();
    }

    public void RemoveValue(string key)
    {
        _keyValueDic.TryRemove(key, out var _);
        TaskAsyncHelper.Run<bool>(Save);
    }

    public string GetValue(string key)
    {
        // A missing key gives an empty string, so it looks the same as a stored empty value;
        // TryGetValue tells them apart.
        return _keyValueDic.TryGetValue(key, out var result) ? result : string.Empty;
    }

    public bool TryGetValue(string key, out string value)
    {
        return _keyValueDic.TryGetValue(key, out value);
    }

    private void InitData()
    {
        try
        {
            NLogHelper.LogInfo(LogModuleType.Common, "开始初始化数据InitData");
            var dic = FileManager.ObjectFromFile<Dictionary<string, string>>(_filePath);
            if (dic != null)
            {
                foreach (var kvp in dic)
                {
                    _keyValueDic.TryAdd(kvp.Key, kvp.Value);
                    NLogHelper.LogDebug(LogModuleType.Common, $"初始化数据InitData key={kvp.Key}, value={kvp.Value}");
                }
            }

            NLogHelper.LogInfo(LogModuleType.Common, "结束初始化数据InitData");
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Exception, "SharePreference init error", ex);
        }
    }

    public Dictionary<string, string> GetAllKeyValue()
    {
        // Returns a copy, so edits to it don't reach the store and are not saved.
        return new Dictionary<string, string>(_keyValueDic);
    }
}
