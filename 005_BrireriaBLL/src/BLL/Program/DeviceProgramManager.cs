/*
 * Fetches a device's program list and caches successful results in memory, keyed by device serial
 * number plus the request parameters in sorted order. Each serial number gets one
 * DeviceProgramService, created on first use and reused afterwards. When several callers ask for
 * the same key while a fetch is running, only the first starts it and the rest queue their
 * callbacks, which all get the one result. UpdateDeviceProgramList refreshes the cache without
 * checking it, and the two clear methods drop cached results either for every device or for one
 * serial number.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Program;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program.Model;
using System.Collections.Concurrent;

namespace BLL.Program
{
    public class DeviceProgramManager : NormalSingleton<DeviceProgramManager>
    {
        /// <summary>
        /// Serves from the cache if it can, and otherwise starts a new fetch or joins one already
        /// running for the same key. The result arrives through onResult, which may run later on
        /// whatever thread the service calls back on.
        /// </summary>
        public void GetDeviceProgramList(Action<ResultData<DevicePlayListData>> onResult, DeviceModel deviceModel, Dictionary<string, string> paramInfo = null)
        {
            NLogHelper.LogInfo("Sn=" + deviceModel.Sn + " GetDeviceProgramList");


            if (paramInfo == null)
            {
                // The shared defaultParamInfo instance is what gets passed on to the service, so a
                // null argument and the default values produce the same cache key.
                paramInfo = defaultParamInfo;
            }

            //查找对应服务
            DeviceProgramService? deviceProgramService = null;
            // With the defaults and Sn "A1", the key is
            // "A1:GetDeviceProgramList:isCompleteInfo=false&page=1&pageSize=20&programType=all&sortOrder=DESC&sortType=0&sourceList=0,1,2,3,4,5,6,7".
            // The order the dictionary entries were added in does not change it.
            string dataKey = GetCacheKey(deviceModel.Sn, "GetDeviceProgramList", paramInfo);
            // SetDeviceModel runs only when the service is created, so later calls for the same Sn
            // reuse the model captured the first time, until ClearDeviceProgramListCache drops the
            // service.
            if (!_cacheService.TryGetValue(deviceModel.Sn, out deviceProgramService))
            {
                deviceProgramService = new DeviceProgramService();
                deviceProgramService.SetDeviceModel(deviceModel);
                _cacheService.TryAdd(deviceModel.Sn, deviceProgramService);
            }


            object? cachedData;
            bool isCached;
            // Reads go through _cacheDataLock because _cacheData is a plain Dictionary that the
            // callbacks also write to.
            lock (_cacheDataLock)
            {
                isCached = _cacheData.TryGetValue(dataKey, out cachedData);
            }
            if (isCached)
            {
                ResultData<DevicePlayListData>? resultData = cachedData as ResultData<DevicePlayListData>;
                if (resultData != null)
                {
                    NLogHelper.LogInfo($"Sn={deviceModel.Sn} GetDeviceProgramList 缓存命中 {resultData.Data?.programInfos?.Count}");
                    onResult(resultData);
                    return;
                }
            }
            else
            {
                NLogHelper.LogInfo("Sn=" + deviceModel.Sn + " GetDeviceProgramList 未缓存命中 获取新数据");
                // 线程安全的访问和添加回调到列表
                var newCallbacksList = new List<Action<ResultData<DevicePlayListData>>>() { onResult };
                bool joined = false;
                bool added = false;
                int waitingCount = 0;
                lock (_requestLock)
                {
                    if (_deviceRequestingCallbacks.TryGetValue(dataKey, out var callbacks))
                    {
                        callbacks.Add(onResult);
                        waitingCount = callbacks.Count;
                        joined = true;
                    }
                    else
                    {
                        // 开始新请求 - 直接添加一个包含当前回调的列表
                        added = _deviceRequestingCallbacks.TryAdd(dataKey, newCallbacksList);
                    }
                }
                if (joined)
                {
                    NLogHelper.LogInfo($"Sn={deviceModel.Sn} GetDeviceProgramList 复用已有请求，当前等待回调数: {waitingCount}");
                    return;
                }
                else
                {
                    // The check and the add run under one lock, so only one caller per key
                    // starts the request and the others join its list.
                    if (added)
                    {
                        // Both successes and failures are sent to every waiting callback, but only
                        // a success is cached. After a failure the next call for the key starts a
                        // fresh fetch.
                        deviceProgramService?.GetDeviceProgramList((result) =>
                        {
                            // 缓存数据
                            if (result.IsSuccess)
                            {
                                lock (_cacheDataLock)
                                {
                                    if (_cacheData.ContainsKey(dataKey))
                                    {
                                        _cacheData[dataKey] = result;
                                    }
                                    else
                                    {
                                        _cacheData.TryAdd(dataKey, result);
                                    }
                                }
                            }
                            // 再设置回调标志
                            if (_deviceRequestingCallbacks.TryRemove(dataKey, out var completedCallbacks))
                            {
                                // The lock matches the one used when adding callbacks, so the copy
                                // holds every callback that joined before the list was removed.
                                List<Action<ResultData<DevicePlayListData>>> toInvoke;
                                lock (_requestLock)
                                {
                                    toInvoke = completedCallbacks.ToList();
                                }
                                foreach (var callback in toInvoke)
                                {
                                    callback(result);
                                }
                            }
                        }, paramInfo);
                    }
                }

   
            }
        }

        /// <summary>
        /// Holds the callbacks waiting on each fetch that is still running, by cache key. An entry
        /// exists only from when a fetch starts until its result is handed out.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<Action<ResultData<DevicePlayListData>>>> _deviceRequestingCallbacks = new();
        private readonly object _requestLock = new object();

        /// <summary>
        /// Always fetches, skipping both the cache lookup and the queued callbacks, and overwrites
        /// the cached entry on success. Callbacks queued by GetDeviceProgramList are not told about
        /// this result.
        /// </summary>
        public async Task UpdateDeviceProgramList(DeviceModel deviceModel, Dictionary<string, string> paramInfo = null)
        {
            NLogHelper.LogInfo("Sn=" + deviceModel.Sn + " UpdateDeviceProgramList更新缓存");
            if (paramInfo == null)
            {
                paramInfo = defaultParamInfo;
            }
            //查找对应服务
            DeviceProgramService? deviceProgramService = null;
            string dataKey = GetCacheKey(deviceModel.Sn, "GetDeviceProgramList", paramInfo);
            if (!_cacheService.TryGetValue(deviceModel.Sn, out deviceProgramService))
            {
                deviceProgramService = new DeviceProgramService();
                deviceProgramService.SetDeviceModel(deviceModel);
                _cacheService.TryAdd(deviceModel.Sn, deviceProgramService);
            }
            var tcs = new TaskCompletionSource<bool>();
            deviceProgramService?.GetDeviceProgramList((result) =>
            {
                // 缓存数据
                if (result.IsSuccess)
                {
                    lock (_cacheDataLock)
                    {
                        if (_cacheData.ContainsKey(dataKey))
                        {
                            _cacheData[dataKey] = result;
                        }
                        else
                        {
                            _cacheData.TryAdd(dataKey, result);
                        }
                    }
                }
                // The task completes whether or not the fetch succeeded, so awaiting it does not
                // show whether the cache changed.
                tcs.TrySetResult(true);
            }, paramInfo);

            await tcs.Task;
        }

        /// <summary>
        /// Dropping the services as well means the next request for each Sn builds a new service
        /// from the DeviceModel it is given then.
        /// </summary>
        public void ClearDeviceProgramListCache()
        {
            lock (_cacheDataLock)
            {
                _cacheData?.Clear();
            }
            _cacheService?.Clear();
        }

        public void ClearDeviceProgramListCacheBySn(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return;
            // The prefix matches the key layout from GetCacheKey, so every parameter variant
            // cached for this Sn is removed. Its service stays in _cacheService.
            var prefix = sn + ":GetDeviceProgramList:";
            lock (_cacheDataLock)
            {
                var keysToRemove = _cacheData.Keys.Where(k => k.StartsWith(prefix)).ToList();
                foreach (var key in keysToRemove)
                    _cacheData.Remove(key);
            }
        }

        /// <summary>
        /// Values are stored as object and cast back to ResultData&lt;DevicePlayListData&gt; when
        /// read.
        /// </summary>
        private Dictionary<string, object> _cacheData = new Dictionary<string, object>();
        private readonly object _cacheDataLock = new object();
        private Dictionary<string, DeviceProgramService> _cacheService = new Dictionary<string, DeviceProgramService>();
        /// <summary>
        /// Used whenever a caller passes no parameters, so it has to stay unchanged or the cache
        /// keys built from it will shift.
        /// </summary>
        private Dictionary<string, string> defaultParamInfo = new Dictionary<string, string>
        {
            {"page", "1"},
            {"pageSize", "20"},
            {"sortType", "0"},
            {"sortOrder", "DESC"},
            {"sourceList", "0,1,2,3,4,5,6,7"},
            {"programType", "all"},
            {"isCompleteInfo", "false"}
        };
        /// <summary>
        /// The same as the defaults except isCompleteInfo=true, so results fetched with it are
        /// cached under a separate key.
        /// </summary>
        public Dictionary<string, string> GetCompleteParamInfoReq = new Dictionary<string, string>
        {
            {"page", "1"},
            {"pageSize", "20"},
            {"sortType", "0"},
            {"sortOrder", "DESC"},
            {"sourceList", "0,1,2,3,4,5,6,7"},
            {"programType", "all"},
            {"isCompleteInfo", "true"}
        };
        /// <summary>
        /// 获取缓存的key
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private string GetCacheKey(string sn, string url, Dictionary<string, string> param)
        {
            // 使用LINQ按键名排序并拼接参数字符串
            var paramString = string.Join("&", param.OrderBy(kvp => kvp.Key).Select(kvp => $"{kvp.Key}={kvp.Value}"));

            // 拼接sn、url和参数字符串
            return $"{sn}:{url}:{paramString}";
        }
    }
}
