/*
 * Builds a single shared catalogue of quick-configuration items, and of sub-items grouped under
 * each item. Each entry is keyed by a JSON key and holds a display-name resource key and an
 * optional support predicate over a DeviceModel. Callers look up definitions by key or ask whether
 * an item or sub-item is supported for a given device. A key with no definition counts as
 * unsupported, while a definition with no predicate counts as supported for any device. Sub-item
 * checks never consult the parent item's predicate. The dictionaries are filled only from the
 * private constructor and are only read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device.QuickConfig.Models;

namespace Brireria.Bll.Device.QuickConfig
{
    /// <summary>
    /// Configuration definition manager
    /// 配置定义管理器，集中管理所有配置项的定义和支持判断
    /// </summary>
    public class ConfigDefinitionManager
    {
        /// <summary>
        /// The static readonly initializer runs once during type initialization, which the runtime
        /// makes thread-safe, so every caller of Instance gets the same fully populated manager.
        /// </summary>
        private static readonly ConfigDefinitionManager _instance = new ConfigDefinitionManager();
        public static ConfigDefinitionManager Instance => _instance;

        /// <summary>
        /// Maps an item's JSON key to its definition; registering the same key again replaces the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<string, ConfigItemDefinition> _itemDefinitions = new Dictionary<string, ConfigItemDefinition>();
        /// <summary>
        /// The outer key is the parent item's JSON key and the inner key is the sub key. An outer
        /// entry exists only once a sub-item has been registered under that parent, so a parent
        /// with no sub-items has no entry here.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ConfigSubItemDefinition>> _subItemDefinitions = new Dictionary<string, Dictionary<string, ConfigSubItemDefinition>>();

        private ConfigDefinitionManager()
        {
            // All definitions must be registered here, before the instance is published through
            // Instance, because nothing else adds entries later.
            InitializeDefinitions();
        }

        private void InitializeDefinitions()
        {
            // 视频源
            RegisterItemDefinition("videoSource", "QuickConfig_VideoSource", 
                device => device?.SFConfig?.ConfigInfo?.VideoSource?.IsSupport == true);
            
            // With no predicate, IsSubItemSupported returns true for this sub-item for any device,
            // including a null one.
            RegisterSubItemDefinition("videoSource", "sourceControlMode", 
                "QuickConfig_SourceControlMode");
            
            // The null-conditional chain ends in "== true", so a null device or any null link
            // gives null == true, which is false, instead of throwing.
            RegisterSubItemDefinition("videoSource", "scheduleTask", 
                "QuickConfig_ScheduleTask",
                device => device?.SFConfig?.ConfigInfo?.VideoSource?.TimedSwitch == true);

            // 屏幕状态
            RegisterItemDefinition("screenState", "QuickConfig_ScreenState", 
                device => true); // 屏幕状态始终显示
            
            // A predicate of device => true gives the same support result as passing no predicate,
            // except that it is actually invoked.
            RegisterSubItemDefinition("screenState", "powerState", 
                "QuickConfig_PowerState",
                device => true);
            
            RegisterSubItemDefinition("screenState", "brightness", 
                "QuickConfig_BrightnessDetail",
                device => true);
            
            RegisterSubItemDefinition("screenState", "colorTemperature", 
                "QuickConfig_CurrentColorTemperature",
                device => device?.SFConfig?.ConfigInfo?.ColorTemperature == true);
            
            RegisterSubItemDefinition("screenState", "volume", 
                "QuickConfig_CurrentVolume",
                device => device?.SFConfig?.ConfigInfo?.Voice == true);

            // 电源管理
            RegisterItemDefinition("powerManagement", "QuickConfig_PowerManagement", 
                device => device?.SFConfig?.ConfigInfo?.PowerManager?.IsSupport == true);
            
            RegisterSubItemDefinition("powerManagement", "relayControl", 
                "QuickConfig_RelayControl",
                device => device?.SFConfig?.ConfigInfo?.PowerManager?.RelayPower == true);
            
            RegisterSubItemDefinition("powerManagement", "rebootTask", 
                "QuickConfig_RebootTask",
                device => device?.SFConfig?.ConfigInfo?.Reboot == true);

            // 时间同步
            RegisterItemDefinition("timeSync", "QuickConfig_TimeSync");
            
            RegisterSubItemDefinition("timeSync", "timeSyncMode", 
                "QuickConfig_TimeSyncModeSetting");
            
            RegisterSubItemDefinition("timeSync", "syncPlay", 
                "QuickConfig_SyncPlay");

            // 网络设置
            RegisterItemDefinition("network", "QuickConfig_Network");
            
            RegisterSubItemDefinition("network", "wifiState", 
                "QuickConfig_WifiStateDetail",
                device => device?.SFConfig?.ConfigInfo?.Wifi == true);
            
            RegisterSubItemDefinition("network", "wifiList", 
                "QuickConfig_WifiList",
                device => device?.SFConfig?.ConfigInfo?.Wifi == true);
            
            RegisterSubItemDefinition("network", "apPower", 
                "QuickConfig_ApPower");

            // 播放配置
            RegisterItemDefinition("playConfig", "QuickConfig_PlayConfig");
            
            RegisterSubItemDefinition("playConfig", "rotation", 
                "QuickConfig_Rotation");
            
            RegisterSubItemDefinition("playConfig", "presetImage", 
                "QuickConfig_PresetImage");
            
            RegisterSubItemDefinition("playConfig", "startingUpLogo", 
                "QuickConfig_StartingUpLogo");
            
            RegisterSubItemDefinition("playConfig", "offLineImage", 
                "QuickConfig_OffLineImage");
            
            RegisterSubItemDefinition("playConfig", "uDiskProgram", 
                "QuickConfig_UDiskProgram");

            // 屏幕拓扑
            RegisterItemDefinition("screenTopology", "QuickConfig_ScreenTopology");
            
            // A sub-item can be gated even though its parent "screenTopology" has no predicate and
            // is therefore always supported.
            RegisterSubItemDefinition("screenTopology", "receiverCard",
                "QuickConfig_ReceiverCard",
                device => device?.SFConfig?.ConfigInfo?.ConfigParam?.IsSupportBackAndRecover == true);
            RegisterSubItemDefinition("screenTopology", "topology", 
                "QuickConfig_Topology");

            // 云服务器设置
            RegisterItemDefinition("cloudServer", "QuickConfig_CloudServer");
            
            RegisterSubItemDefinition("cloudServer", "calranoBind", 
                "QuickConfig_CalranoBind");
            
            RegisterSubItemDefinition("cloudServer", "careBind", 
                "QuickConfig_CareBind");

            // 外设
            RegisterItemDefinition("peripheral", "QuickConfig_Peripheral");
            
            RegisterSubItemDefinition("peripheral", "multiFunctionCard", 
                "QuickConfig_MultiFunctionCardName");
            
            RegisterSubItemDefinition("peripheral", "sensorConfig", 
                "QuickConfig_SensorConfig");
            
            RegisterSubItemDefinition("peripheral", "rfConfig", 
                "QuickConfig_RfConfig");
        }

        /// <summary>
        /// The dictionary indexer overwrites silently, so a duplicate jsonKey keeps only the last
        /// registration.
        /// </summary>
        private void RegisterItemDefinition(string jsonKey, string displayName, Func<DeviceModel, bool> supportChecker = null)
        {
            _itemDefinitions[jsonKey] = new ConfigItemDefinition
            {
                JsonKey = jsonKey,
                DisplayName = displayName,
                SupportChecker = supportChecker
            };
        }

        private void RegisterSubItemDefinition(string jsonKey, string subKey, string displayName, Func<DeviceModel, bool> supportChecker = null)
        {
            // The inner dictionary is created lazily the first time a parent key receives a
            // sub-item.
            if (!_subItemDefinitions.ContainsKey(jsonKey))
            {
                _subItemDefinitions[jsonKey] = new Dictionary<string, ConfigSubItemDefinition>();
            }

            // Sub keys only need to be unique within one parent; the same subKey under two parents
            // gives two independent entries.
            _subItemDefinitions[jsonKey][subKey] = new ConfigSubItemDefinition
            {
                SubKey = subKey,
                DisplayName = displayName,
                SupportChecker = supportChecker
            };
        }

        /// <summary>
        /// Get configuration item definition
        /// 获取配置项定义
        /// </summary>
        /// <param name="jsonKey">JSON key</param>
        /// <returns>Configuration item definition / 配置项定义</returns>
        public ConfigItemDefinition GetItemDefinition(string jsonKey)
        {
            // Returns null for an unknown key instead of throwing. A null jsonKey makes
            // Dictionary.TryGetValue throw ArgumentNullException.
            return _itemDefinitions.TryGetValue(jsonKey, out var definition) ? definition : null;
        }

        /// <summary>
        /// Get sub configuration item definition
        /// 获取子配置项定义
        /// </summary>
        /// <param name="jsonKey">JSON key</param>
        /// <param name="subKey">Sub item key</param>
        /// <returns>Sub configuration item definition / 子配置项定义</returns>
        public ConfigSubItemDefinition GetSubItemDefinition(string jsonKey, string subKey)
        {
            // Both lookups must succeed. An unknown parent key, or a known parent without that
            // subKey, yields null.
            return _subItemDefinitions.TryGetValue(jsonKey, out var subDict) && 
                   subDict.TryGetValue(subKey, out var definition) ? definition : null;
        }

        /// <summary>
        /// Get all sub configuration item definitions
        /// 获取所有子配置项定义
        /// </summary>
        /// <param name="jsonKey">JSON key</param>
        /// <returns>Sub configuration item definitions / 子配置项定义集合</returns>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions(string jsonKey)
        {
            // An unknown jsonKey yields a new empty list, never null. ToList copies the values, so
            // changing the returned list does not touch the registry.
            return _subItemDefinitions.TryGetValue(jsonKey, out var subDict) 
                ? subDict.Values.ToList() 
                : new List<ConfigSubItemDefinition>();
        }

        /// <summary>
        /// Check if configuration item is supported
        /// 检查配置项是否支持
        /// </summary>
        /// <param name="jsonKey">JSON key</param>
        /// <param name="device">Device model</param>
        /// <returns>Whether supported / 是否支持</returns>
        public bool IsItemSupported(string jsonKey, DeviceModel device)
        {
            var definition = GetItemDefinition(jsonKey);
            // Evaluation short-circuits. A missing definition gives false. A null predicate gives
            // true without being called. Otherwise the predicate's result is returned. For
            // example, "videoSource" with a device whose VideoSource.IsSupport is false gives
            // false, and "unknown" gives false.
            return definition != null && (definition.SupportChecker == null || definition.SupportChecker(device));
        }

        /// <summary>
        /// Check if sub configuration item is supported
        /// 检查子配置项是否支持
        /// </summary>
        /// <param name="jsonKey">JSON key</param>
        /// <param name="subKey">Sub item key</param>
        /// <param name="device">Device model</param>
        /// <returns>Whether supported / 是否支持</returns>
        public bool IsSubItemSupported(string jsonKey, string subKey, DeviceModel device)
        {
            var definition = GetSubItemDefinition(jsonKey, subKey);
            // Same rules as IsItemSupported, applied to the sub-item alone. ("network", "apPower")
            // is true even for a null device. ("screenState", "volume") is false when
            // ConfigInfo.Voice is false or unset.
            return definition != null && (definition.SupportChecker == null || definition.SupportChecker(device));
        }
    }
}
