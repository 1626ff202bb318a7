/*
 * Loads the per-product configuration file into a cached two-level dictionary and answers lookups
 * by product name, model name or a "Def" fallback entry. The file holds a JSON object whose
 * top-level keys name products or models and whose values are objects of config keys. It is read
 * as Base64 first and as plain JSON if that fails. Typed getters go through GetConfigValue, then
 * GetConfigData, then GetAllConfigData. SaveConfigData writes through FileManager and then clears
 * the cache, so the next read reloads from disk.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.Power.Model;
using Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brireria.Core.Device.Util
{
    /// <summary>
    /// 产品型号配置文件帮助类
    /// </summary>
    public static class ProductModelConfigHelper
    {
        /// <summary>
        /// Serializes the reload and clear of the cache; reads of the cached dictionary itself are
        /// not locked.
        /// </summary>
        private static readonly object _dataLock = new object();
        private static readonly string ConfigPath = CommonFolderHelper.GetStartupPath("ProductModelConfig.json", "Config");
        /// <summary>
        /// Outer key is a product name, model name or "Def"; inner key is a config name such as
        /// "SensorList". Null or empty means not loaded yet.
        /// </summary>
        private static Dictionary<string, Dictionary<string, JToken>> _configDataDic;

        private static Dictionary<string, Dictionary<string, JToken>> LoadFromFile()
        {
            // A missing file yields an empty dictionary, which GetAllConfigData treats as not
            // loaded, so each later call checks the disk again.
            if (!File.Exists(ConfigPath))
            {
                return new Dictionary<string, Dictionary<string, JToken>>();
            }
            try
            {
                var base64 = File.ReadAllText(ConfigPath, System.Text.Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(base64))
                {
                    return new Dictionary<string, Dictionary<string, JToken>>();
                }
                string json;
                try
                {
                    // The file is expected to be Base64 of UTF-8 JSON; if decoding throws, the raw
                    // text is parsed as JSON instead.
                    var bytes = Convert.FromBase64String(base64.Trim());
                    json = Encoding.UTF8.GetString(bytes);
                }
                catch
                {
                    json = base64;
                }
                var fileJson = JObject.Parse(json);
                var result = new Dictionary<string, Dictionary<string, JToken>>();
                foreach (var property in fileJson.Properties())
                {
                    var productDic = new Dictionary<string, JToken>();
                    // A top-level value that is not a JSON object still gets an entry, with an
                    // empty inner dictionary.
                    if (property.Value is JObject productJson)
                    {
                        foreach (var kv in productJson.Properties())
                        {
                            productDic[kv.Name] = kv.Value;
                        }
                    }
                    result[property.Name] = productDic;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any read or parse failure is logged and turned into an empty dictionary, so
                // lookups fall back to null rather than throwing.
                NLogHelper.LogError("ProductModelConfigHelper LoadFromFile Error", ex);
                return new Dictionary<string, Dictionary<string, JToken>>();
            }
        }

        /// <summary>
        /// 获取所有配置数据
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, JToken>> GetAllConfigData()
        {
            // The emptiness check runs outside the lock, so an empty load is retried on every call
            // until the file yields entries.
            if (_configDataDic == null || _configDataDic.Count == 0)
            {
                lock (_dataLock)
                {
                    _configDataDic = LoadFromFile();
                }
            }
            return _configDataDic;
        }

        /// <summary>
        /// 获取指定型号以及终端产品的配置数据
        /// </summary>
        /// <param name="modeName">型号</param>
        /// <param name="productName">终端产品名称:Captivation、JT50Plus、TB50、LCB4K、TN65、TU4K</param>
        /// <returns></returns>
        public static Dictionary<string, JToken> GetConfigData(string modeName, string productName)
        {
            var configDataDic = GetAllConfigData();
            // With no product name the "Def" entry is returned, or null if the file has none.
            if (string.IsNullOrEmpty(productName))
            {
                configDataDic.TryGetValue("Def", out var defValue);
                return defValue;
            }
            if (string.IsNullOrEmpty(modeName))
            {
                // Derives the model from the leading letters of the product name, stopping at the
                // first non-letter. For example, "TB50" gives "TB", and "JT50Plus" gives "JT".
                var pre = new StringBuilder();
                foreach (var ch in productName)
                {
                    if (!char.IsLetter(ch))
                    {
                        break;
                    }
                    pre.Append(ch);
                }
                // A product name that starts with a digit, such as "50TB", leaves no prefix, so
                // the lookup drops to "Def".
                modeName = pre.Length > 0 ? pre.ToString() : null;
            }
            if (string.IsNullOrEmpty(modeName))
            {
                configDataDic.TryGetValue("Def", out var tmp);
                return tmp;
            }
            // Any product starting with TU4K, such as "TU4KPro", is forced onto the "TU4K" model
            // entry, overriding the derived or passed model.
            if (productName.StartsWith("TU4K", StringComparison.OrdinalIgnoreCase))
            {
                modeName = "TU4K";
            }

            // Lookup order is an exact product name first, then the model, then "Def". Keys use
            // the dictionary's default case-sensitive comparison.
            if (configDataDic.TryGetValue(productName, out var value))
            {
                return value;
            }
            if (configDataDic.TryGetValue(modeName, out var modeValue))
            {
                return modeValue;
            }
            configDataDic.TryGetValue("Def", out var defValue1);
            return defValue1;
        }

        /// <summary>
        /// 获取温湿度传感器临界值
        /// </summary>
        /// <returns></returns>
        public static SensorList GetSensorList()
        {
            // Passing null for both names makes GetConfigData return the "Def" entry, so sensor
            // limits are read from the default section only.
            return GetConfigValue<SensorList>(null, null, "SensorList");
        }

        /// <summary>
        /// 获取电源相关信息（功能管理）
        /// </summary>
        /// <returns></returns>
        public static FunPowerInfo GetFunPowerInfo()
        {
            return GetConfigValue<FunPowerInfo>(null, null, "FunPowerInfo");
        }

        /// <summary>
        /// 获取MFN温湿度信息
        /// </summary>
        /// <returns></returns>
        public static List<MFNSensorList> GetMFNSensorInfo()
        {
            return GetConfigValue<List<MFNSensorList>>(null, null, "MFNSensorInfo");
        }

        /// <summary>
        /// 校对用的通道数据
        /// </summary>
        /// <returns></returns>
        public static ChannelList GetChannelList(string modeName, string productName)
        {
            // Unlike the global getters, channel data is resolved per product and model through
            // the full fallback chain.
            return GetConfigValue<ChannelList>(modeName, productName, "ChannelList");
        }

        /// <summary>
        /// 获取配置值
        /// </summary>
        /// <param name="modeName"></param>
        /// <param name="productName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static JToken GetConfigValue(string modeName, string productName, string key)
        {
            var configData = GetConfigData(modeName, productName);
            // Returns null both when no entry matched and when the matched entry lacks the key.
            if (configData != null && configData.TryGetValue(key, out var token))
            {
                return token;
            }
            return null;
        }

        /// <summary>
        /// 获取配置值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modeName"></param>
        /// <param name="productName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetConfigValue<T>(string modeName, string productName, string key) where T : class
        {
            var token = GetConfigValue(modeName, productName, key);
            if (token == null)
            {
                return null;
            }
            // Converts with Json.NET's default serializer; a token whose shape does not fit T
            // throws here, and the exception is not caught.
            return token.ToObject<T>();
        }

        /// <summary>
        /// 保存配置数据
        /// </summary>
        /// <param name="configData"></param>
        /// <returns></returns>
        public static bool SaveConfigData(Dictionary<string, Dictionary<string, JToken>> configData)
        {
            try
            {
                // 将数据转换为JSON字符串
                string jsonString = JsonConvert.SerializeObject(configData ?? new Dictionary<string, Dictionary<string, JToken>>());

                // 写入Base64编码文件
                bool success = FileManager.WriteToFileWithBase64(ConfigPath, jsonString);

                // The cache is cleared only after a successful write, so a failed save leaves the
                // previously loaded data in use.
                if (success)
                {
                    // 重置缓存，下次访问时重新加载
                    ReloadCache();
                }

                return success;
            }
            catch (Exception)
            {
                // Serialization or write exceptions are swallowed and reported as false.
                return false;
            }
        }

        /// <summary>
        /// 强制重新加载配置数据（当配置文件发生变化时调用）
        /// </summary>
        public static void ReloadCache()
        {
            lock (_dataLock)
            {
                // Setting null rather than reloading here defers the file read to the next
                // GetAllConfigData call.
                _configDataDic = null;
            }
        }
    }
}
