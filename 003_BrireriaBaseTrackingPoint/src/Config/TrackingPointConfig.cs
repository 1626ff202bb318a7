/*
 * Loads the tracking endpoint setting from a JSON file in the startup "Config" folder once and
 * caches it in a static instance behind a lock. Both Instance and Init load on first use. A
 * missing file, a null deserialization result or a thrown exception falls back to a default
 * instance carrying the built-in URL. ClearCache drops the cached instance, and Reload clears it
 * and then loads again. Every read of TrackingUrl passes the stored value through
 * CommonRequestUrl.Rebase.
 */
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;

namespace Brireria.Base.TrackingPoint.Config
{
    /// <summary>
    /// TrackingPoint配置管理类
    /// 提供单例模式访问，支持从配置文件读取URL
    /// </summary>
    public class TrackingPointConfig
    {
        /// <summary>
        /// 配置文件URL
        /// </summary>
        [JsonProperty("TrackingUrl")]
        public string TrackingUrl { get => CommonRequestUrl.Rebase(field); set; } = "https://ubd.tracking.example/sa?project=production";

        // 单例实例
        private static TrackingPointConfig? _instance = null;
        /// <summary>
        /// Guards first-time loading and cache clearing so that two threads cannot both run
        /// LoadConfig.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Set to true even after a failed load, so a failure is not retried until ClearCache or
        /// Reload is called.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// 获取TrackingPointConfig实例
        /// </summary>
        public static TrackingPointConfig Instance
        {
            get
            {
                if (!_initialized)
                {
                    Init();
                }
                // If _instance is null when it is read here, for example after a concurrent
                // ClearCache, a new default instance is returned without being cached.
                return _instance ?? new TrackingPointConfig();
            }
        }

        /// <summary>
        /// 初始化TrackingPointConfig实例
        /// </summary>
        /// <returns>TrackingPointConfig实例</returns>
        public static TrackingPointConfig Init()
        {
            // Fast path without the lock once loading has finished.
            if (_initialized)
            {
                return _instance ?? new TrackingPointConfig();
            }

            lock (_lock)
            {
                // Checked again inside the lock because another thread may have finished loading
                // while this one waited.
                if (_initialized)
                {
                    return _instance ?? new TrackingPointConfig();
                }

                try
                {
                    NLogHelper.LogInfo(LogModuleType.TrackingPoint, "TrackingPointConfig Init 开始");
                    _instance = LoadConfig();
                    _initialized = true;
                    NLogHelper.LogInfo(LogModuleType.TrackingPoint, "TrackingPointConfig Init 完成");
                    return _instance;
                }
                catch (Exception ex)
                {
                    // Any exception that escapes LoadConfig still leaves a default instance cached
                    // and marked initialized.
                    NLogHelper.LogError(LogModuleType.TrackingPoint, "加载TrackingPointConfig配置失败，使用默认配置", ex);
                    _instance = new TrackingPointConfig();
                    _initialized = true;
                    return _instance;
                }
            }
        }

        /// <summary>
        /// 从配置文件加载配置
        /// </summary>
        private static TrackingPointConfig LoadConfig()
        {
            try
            {
                // 使用CommonFolderHelper获取配置文件路径
                string configPath = CommonFolderHelper.GetStartupPath("TrackingPointConfig.json", "Config");
                
                if (File.Exists(configPath))
                {
                    string json = File.ReadAllText(configPath);
                    // A JSON file without a TrackingUrl key keeps the initializer's default URL,
                    // because Newtonsoft only assigns properties that appear in the JSON.
                    var config = JsonConvert.DeserializeObject<TrackingPointConfig>(json);
                    // Null comes from content such as the JSON literal null, and in that case
                    // loading falls through to the default.
                    if (config != null)
                    {
                        // 业务日志：配置加载成功
                        NLogHelper.LogInfo(LogModuleType.TrackingPoint, $"成功加载TrackingPointConfig配置文件: {configPath}");
                        return config;
                    }
                    else
                    {
                        // 异常日志：配置文件反序列化失败
                        NLogHelper.LogError(LogModuleType.TrackingPoint, $"TrackingPointConfig配置文件反序列化失败，使用默认配置: {configPath}");
                    }
                }
                else
                {
                    // 业务日志：配置文件不存在
                    NLogHelper.LogInfo(LogModuleType.TrackingPoint, $"TrackingPointConfig配置文件不存在，使用默认配置: {configPath}");
                }
            }
            catch (Exception ex)
            {
                // 异常日志：加载配置失败
                NLogHelper.LogError(LogModuleType.TrackingPoint, "加载TrackingPointConfig配置失败，使用默认配置", ex);
            }

            // 业务日志：使用默认配置
            NLogHelper.LogInfo(LogModuleType.TrackingPoint, "TrackingPointConfig使用默认配置");
            // Reached when the file is missing, the result is null or an exception was caught.
            return new TrackingPointConfig();
        }

        /// <summary>
        /// 清除配置缓存
        /// </summary>
        public static void ClearCache()
        {
            lock (_lock)
            {
                // The next Instance or Init call reads the file from disk again.
                _instance = null;
                _initialized = false;
            }
        }

        /// <summary>
        /// 重新加载配置
        /// </summary>
        public static void Reload()
        {
            ClearCache();
            // If another thread's Instance access loads first, Init just returns that cached
            // result.
            Init();
        }
    }
}
