/*
 * Builds the capability report a device publishes as JSON. SFConfigInfo is a tree of boolean flags
 * and nested flag groups, and Newtonsoft.Json attributes bind each one to a fixed wire name. Its
 * constructor fills most nested groups and switches on a default set of features, so a new
 * instance serializes with populated groups. Some getters do more than read a field: they AND
 * their stored flag with the shared CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate switch,
 * or, for CustomResolution, derive the value from the nested Resolution group. What gets written
 * out therefore depends on state at serialization time, not only on what was last set.
 */
using System;
using System.Runtime.Serialization;
using Config;
using Newtonsoft.Json;

namespace brireria.Core.Device.Model.Device
{
  /// <summary>
  /// Because the class carries [DataContract], Newtonsoft.Json serializes it opt-in: only members
  /// marked [JsonProperty] or [DataMember] are read or written. The private backing fields stay out
  /// of the JSON, and any new public member needs an attribute to appear at all.
  /// </summary>
  [DataContract]
  public class SFConfigInfo
  {
    /// <summary>
    /// A new instance has every group this constructor creates set to a non-null value, which the
    /// CustomResolution getter depends on. Demote, PlayServiceEnable, Screenshots, CscParameters,
    /// ConfigParam, ZipRunningLog and SourceOutMode are not assigned here and stay null until set
    /// or deserialized. Boolean fields not listed below, such as Spots, Power, NewProtocol or
    /// HttpServer, keep the default false.
    /// </summary>
    public SFConfigInfo()
    {
      Rotation = new Rotation();
      SensorBoard = new SensorBoard();
      UGConfig = new UpgradeConfig();
      BrightConfig = new BrightnessConfig();
      // The object initializer runs after Network is constructed, so only these six flags become
      // true. Other network flags such as IsSupportDetection, AirPlane or Log4GModule remain
      // false.
      Network = new Network() { IsSupport = true, Wifi = true, Wired = true, AP = true, Mobile = true,Apn = true };
      DeviceInfo = new DeviceInfo();
      DevService = new DevService();
      ReverseServer = new ReverseServer();
      // VideoSource's own constructor already creates an Input, an Output and a VideoScale. This
      // initializer then replaces InputSource with a fresh Input whose IsSupport and Hdmi are
      // true, while HdmiFirst and HdmiScale stay true from Input's field initializers.
      // VideoVersion2 is left false, so IsSupportWebsocket and IsSupportAspectRatioLockCapability
      // both read false on a default instance.
      VideoSource = new VideoSource() { IsSupport = true, Hdmi = true, InputSource = new Input() { IsSupport = true, Hdmi = true } };
      // Only IsSupportProduct is switched on here; IsSupport and IsSupportLoraInfo stay false.
      RadioFrequencyManage = new RadioFrequencyManage() { IsSupportProduct = true };
      // HistoryRecord and NoLedOut are not set, so they stay false; HistoryRecord reads false even
      // when the global gate is on.
      Monitoring = new Monitoring() { IsSupport = true, ClearMedia = true, Memory = true, CPU = true, AmbientBrightness = true };
      // GPS, NTPServer, DayLightOffset, UnifiedTimeZoneV1 and UnifiedCommand are left false.
      TimeControl = new TimeControl() { IsSupport = true, Manual = true, NTP = true, Lora = true };
      Resolution = new Resolution() { IsSupport = true };
      ReceiveCard = new ReceiveCardClass();
      PlayManager = new PlayManager() { IsSupport = true, ProgramListManager = true };
      ScreenConfig = new ScreenConfig();
      InfraredDetector = new InfraredDetector();
      DeviceState = new DeviceState();
      Reboot = true;
      ScreenPower = true;
      SyncPlay = true;
      VideoSourceSwitch = true;
      Update = true;
      Screenshot = true;
      TimeZone = true;
      Voice = true;
      Light = true;
      UpdateOS = true;
      Wifi = true;
      Care = true;
      Calrano = true;
      Playlog = true;
      ColorTemperature = true;
      FontManager = true;
      TerminalInfo = true;
      PowerManager = new PowerManager();
      ReverseServer = new ReverseServer();
      Traffic = new Traffic();
      PingBoss = new PingBoss();
      Logcat = new Logcat();
    }
    /// <summary>
    /// websocket 降级
    /// </summary>
    [JsonProperty("ReverseServer")]
    public ReverseServer ReverseServer;
    [JsonProperty("DevService")]
    public DevService DevService;

    /// <summary>
    /// 开机提示音开关
    /// </summary>
    [JsonProperty("SPOTS")]
    public bool Spots;
    [JsonProperty("REBOOT")]
    public bool Reboot;
    [JsonProperty("SCREENPOWER")]
    public bool ScreenPower;
    /// <summary>
    /// Created by the constructor, so IsSupportBindv2 can be read without a null check on a default
    /// instance; it starts false.
    /// </summary>
    [JsonProperty("PingBoss")]
    public PingBoss PingBoss { get; set; }
    [JsonProperty("VIDEO_SOURCE_SWITCH")]
    public bool VideoSourceSwitch;

    /// <summary>
    /// Backing value for SelfCheck, kept private so the gate in the getter applies on every read,
    /// including when the report is serialized.
    /// </summary>
    private bool _selfCheck;

    /// <summary>
    /// 播放同步开关
    /// </summary>
    [JsonProperty("SYNC_PLAY")]
    public bool SyncPlay { get; set; }

    [JsonProperty("DEMOTEOS")]
    public bool DEMOTEOS;

    /// <summary>
    /// Not created by the constructor, so it is null unless assigned in code or supplied by
    /// incoming JSON.
    /// </summary>
    [JsonProperty("Demote")]
    public Demote Demote { get; set; }

    [JsonProperty("Traffic")]
    public Traffic Traffic { get; set; }

    [JsonProperty("HttpServer")]
    public bool HttpServer;

    [JsonProperty("UpgProgressForOffline")]
    public bool UpgProgressForOffline;

    [JsonProperty("UpgradeForOta")]
    public bool UpgradeForOta;

    [JsonProperty("UPDATE")]
    public bool Update;

    [JsonProperty("SCREENSHOT")]
    public bool Screenshot;

    [JsonProperty("TIMEZONE")]
    public bool TimeZone;

    [JsonProperty("POWER")]
    public bool Power;

    [JsonProperty("VOICE")]
    public bool Voice;

    [JsonProperty("LIGHT")]
    public bool Light;

    [JsonProperty("UPDATEOS")]
    public bool UpdateOS;

    [JsonProperty("WIFI")]
    public bool Wifi;

    [JsonProperty("CARE")]
    public bool Care;

    [JsonProperty("CALRANO")]
    public bool Calrano;

    [JsonProperty("PLAYLOG")]
    public bool Playlog;
    [JsonProperty("COLORTEMPERATURE")]
    public bool ColorTemperature;
    [JsonProperty("NEWPROTOCOL")]
    public bool NewProtocol;

    /// <summary>
    /// SelfCheck上报
    /// </summary>
    [JsonProperty("SelfCheck")]
    public bool SelfCheck
    {
      // Reports true only when both the stored value and the global capability gate are true.
      // Example: after deserializing "SelfCheck": true with the gate off, the getter returns false
      // and re-serializing writes false. The stored true is kept and shows again once the gate
      // turns on.
      get => _selfCheck && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
      set => _selfCheck = value;
    }
    [JsonProperty("RELAYPOWER")]
    public bool RelayPower;
    /// <summary>
    /// The field name RrelayPowerConfig is what C# code uses; the JSON key is RELAYPOWERCONFIG.
    /// </summary>
    [JsonProperty("RELAYPOWERCONFIG")]
    public bool RrelayPowerConfig;
    [JsonProperty("POWERCUSTOMCONFIG")]
    public bool PowerCustomConfig;
    [JsonProperty("SOLIDPOWER")]
    public bool SolidPower;
    [JsonProperty("PowerManager")]
    public PowerManager PowerManager;

    /// <summary>
    /// 推播服务连接状态
    /// </summary>
    [JsonProperty("PlayServiceEnable")]
    public PlayServiceEnable PlayServiceEnable { get; set; }
    /// <summary>
    /// FontManager is written under the NEXUSFONT key, so searching the JSON for the property name
    /// will not find it.
    /// </summary>
    [JsonProperty("NEXUSFONT")]
    public bool FontManager;
    [JsonProperty("GPSLOCATION")]
    public bool GPSLOCATION;
    [JsonProperty("Screenshots")]
    public Screenshots Screenshots { get; set; }
    [JsonProperty("TERMINALINFO")]
    public bool TerminalInfo;
    [JsonProperty("RESET")]
    public bool Reset;
    [JsonProperty("RESET_INFO")]
    public bool Reset_info;
    /// <summary>
    /// These member names differ from their keys: BrightConfig is written as Brightness and
    /// UGConfig as Upgrade.
    /// </summary>
    [JsonProperty("Brightness")]
    public BrightnessConfig BrightConfig;

    [JsonProperty("Upgrade")]
    public UpgradeConfig UGConfig;

    [JsonProperty("Network")]
    public Network Network;
    [JsonProperty("DeviceInfo")]
    public DeviceInfo DeviceInfo;

    /// <summary>
    /// Holds only the explicitly set part of CustomResolution; the getter can still report true
    /// when this is false.
    /// </summary>
    private bool _customResolution;

    [JsonProperty("VideoSource")]
    public VideoSource VideoSource;

    [JsonProperty("RadioFrequencyManage")]
    public RadioFrequencyManage RadioFrequencyManage;

    [JsonProperty("Monitoring")]
    public Monitoring Monitoring;

    [JsonProperty("TimeControl")]
    public TimeControl TimeControl;

    [JsonProperty("Resolution")]
    public Resolution Resolution;

    [JsonProperty("CustomResolution")]
    public bool CustomResolution
    {
      // True if the explicit flag is set, if Resolution.CustomResolution is true, or if Resolution
      // recommends a custom resolution and ResolutionNonList is false. Example: explicit false,
      // CustomResolution false, RecommendCustomResolution true and ResolutionNonList false gives
      // true; setting ResolutionNonList to true then gives false. Resolution must be non-null
      // whenever this is read, including during serialization.
      get => _customResolution || Resolution.CustomResolution || (Resolution.RecommendCustomResolution && !Resolution.ResolutionNonList);
      // The setter stores only the explicit flag, so setting false cannot override the Resolution
      // terms. A deserialize-then-serialize round trip can therefore turn an incoming false into
      // true.
      set => _customResolution = value;
    }

    /// <summary>
    /// 04-15-09-00修改为大厂款
    /// </summary>
    [JsonProperty("TU_PRODUCT")]
    public bool TU_PRODUCT;

    /// <summary>
    /// Typed as object, so any JSON shape is kept as received: Newtonsoft.Json turns an object or
    /// array into a JToken and a primitive into its CLR value.
    /// </summary>
    [JsonProperty("ZipRunningLog")]
    public object ZipRunningLog;
    [JsonProperty("SensorBoard")]
    public SensorBoard SensorBoard;
    [JsonProperty("Rotation")]
    public Rotation Rotation;

    [JsonProperty("ReceiveCard")]
    public ReceiveCardClass ReceiveCard;
    [JsonProperty("PlayManager")]
    public PlayManager PlayManager;
    [JsonProperty("ScreenConfig")]
    public ScreenConfig ScreenConfig;
    [JsonProperty("Logcat")]
    public Logcat Logcat;

    /// <summary>
    /// 是否支持 AspectRatioLock
    /// </summary>
    [JsonIgnore]
    public bool IsSupportAspectRatioLockCapability =>
        (VideoSource?.VideoVersion2 ?? false) && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;

    /// <summary>
    /// 是否支持 WebSocket 格式
    /// </summary>
    [JsonIgnore]
    public bool IsSupportWebsocket => VideoSource?.VideoVersion2 ?? false;

    /// <summary>
    /// 7寸大屏通知的显示控制开关
    /// </summary>
    [JsonProperty("DISPLAYCONTROL")]
    public bool Displaycontrol { get; set; }

    /// <summary>
    /// Like ZipRunningLog, this keeps whatever JSON value arrives and stays null when absent.
    /// </summary>
    [JsonProperty("SourceOutMode")]
    public object SourceOutMode { get; set; }

    [JsonProperty("InfraredDetector")]
    public InfraredDetector InfraredDetector { get; set; }

    [JsonProperty("DeviceState")]
    public DeviceState DeviceState { get; set; }
    /// <summary>
    /// csc参数
    /// </summary>
    [JsonProperty("CscParameters")]
    public CSCParameters CscParameters { get; set; }
    [JsonProperty("ConfigParam")]
    public ConfigParam ConfigParam { get; set; }

  }
  /// <summary>
  /// Not created by SFConfigInfo; when present, both flags serialize because each carries
  /// [JsonProperty] under the opt-in contract.
  /// </summary>
  [DataContract]
  public class Demote
  {
    [JsonProperty("IsReportWs")]
    public bool IsReportWs { get; set; }
    [JsonProperty("IsSupport")]
    public bool IsSupport { get; set; }

  }
  /// <summary>
  /// Without [DataContract], Newtonsoft.Json serializes every public member of this class by
  /// default; the attributes only pin the wire names.
  /// </summary>
  public class RenderModeInfo
  {
    [JsonProperty("IsSupport")]
    public bool IsSupport { get; set; }
    [JsonProperty("IsSupportOpenGLRenderMode")]
    public bool IsSupportOpenGLRenderMode { get; set; }
    [JsonProperty("IsSupportSurfaceViewRenderMode")]
    public bool IsSupportSurfaceViewRenderMode { get; set; }
  }

  /// <summary>
  /// Every flag starts false, so the ReceiveCard group that SFConfigInfo creates reports nothing
  /// supported until set.
  /// </summary>
  public class ReceiveCardClass
  {
    [JsonProperty("IsSupport")]
    public bool IsSupport { get; set; }
    [JsonProperty("Config")]
    public bool Config { get; set; }
    [JsonProperty("Temperature")]
    public bool Temperature { get; set; }
    [JsonProperty("IsSupportProduct")]
    public bool IsSupportProduct { get; set; }
  }
  public class Rotation
  {
    [JsonProperty("IsSupport")]
    public bool IsSupport { get; set; }
  }
  /// <summary>
  /// This class has no [DataContract], so the unattributed IsSupport and SensorInfo fields are
  /// still serialized under their own names.
  /// </summary>
  public class SensorBoard
  {
    public bool IsSupport;
    public bool SensorInfo;
    [JsonProperty("IsSupportProduct")]
    public bool IsSupportProduct;
    [JsonProperty("IsSupportSensorConfigUpdate")]
    public bool IsSupportSensorConfigUpdate;
    /// <summary>
    /// The only flag in this group that defaults to true, so a new SensorBoard reports
    /// IsSupportConfig485Occupied as true unless it is cleared.
    /// </summary>
    [JsonProperty("IsSupportConfig485Occupied")]
    public bool IsSupportConfig485Occupied = true;

  }
  /// <summary>
  /// All five flags default to false on the instance SFConfigInfo creates.
  /// </summary>
  [DataContract]
  public class BrightnessConfig
  {
    [JsonProperty("V2")]
    public bool V2;
    [JsonProperty("Validity")]
    public bool Validity;
    [JsonProperty("CompleteCron")]
    public bool CompleteCron;
    [JsonProperty("FloatValue")]
    public bool FloatValue;
    [JsonProperty("SupportPeriod")]
    public bool SupportPeriod;

  }

  [DataContract]
  public class UpgradeConfig
  {
    /// <summary>
    /// Under [DataContract] these private fields are not written to JSON; the attributed properties
    /// below carry their values.
    /// </summary>
    private bool _isSupportCheckValid;
    private bool _isSupportCustomUpdate;
    private bool _getStoragePathByType;

    [JsonProperty("IsSupportCheckValid")]
    public bool IsSupportCheckValid
    {
      get => _isSupportCheckValid;
      set => _isSupportCheckValid = value;
    }
    [JsonProperty("IsSupportCustomUpdate")]
    public bool IsSupportCustomUpdate
    {
      get => _isSupportCustomUpdate;
      set => _isSupportCustomUpdate = value;
    }
    [JsonProperty("GetStoragePathByType")]
    public bool GetStoragePathByType
    {
      get => _getStoragePathByType;
      set => _getStoragePathByType = value;
    }
  }

  [DataContract]
  public class DeviceInfo
  {
    private bool _Specifications;

    [JsonProperty("Specifications")]
    public bool Specifications
    {
      get => _Specifications;
      set => _Specifications = value;
    }

    /// <summary>
    /// Defaults to true, so the DeviceInfo created by SFConfigInfo reports this flag while
    /// Specifications stays false.
    /// </summary>
    [JsonProperty("DisplaySenderFpgaVer")]
    public bool DisplaySenderFpgaVer { get; set; } = true;
  }

  [DataContract]
  public class PingBoss
  {
    private bool _isSupportBindv2;

    [JsonProperty("IsSupportBindv2")]
    public bool IsSupportBindv2
    {
      // Gated like SFConfigInfo.SelfCheck: the stored value is returned only while the global
      // capability gate is on.
      get => _isSupportBindv2 && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
      set => _isSupportBindv2 = value;
    }
  }

  /// <summary>
  /// Several wire names differ from the C# names: ApWall, APPower, IsSupportSimModeSwitch,
  /// IsSupportGetModuleInfo, IsSupportApChannelSet, ApAutoChannel and isSupportChannelList.
  /// Renaming a property leaves the JSON unchanged, but editing an attribute string changes the
  /// key.
  /// </summary>
  [DataContract]
  public class Network
  {
    private bool _isSupportDetection;
    private bool _isSupportModuleUpdate;
    private bool _isSupport;
    private bool _wifi;
    private bool _wired;
    private bool _ap;
    private bool _isSupportApWall;
    private bool _apPower;
    private bool _mobile;
    private bool _isSupportNetworkCheck;
    private bool _isSupportMultiDns;
    private bool _WiFiApSwitch;
    private bool _WiredNetworkConnectionWifi;
    private bool _apn;
    private bool _airPlane;
    private bool _workStateFor4G;
    private bool _netStateFor4G;
    private bool _restart4GModule;
    private bool _log4G;
    private bool _isApAutoChannel;
    private bool _isSupportChannelList;
    private bool _log4GModule;

    [JsonProperty("IsSupportDetection")]
    public bool IsSupportDetection
    {
      get => _isSupportDetection;
      set => _isSupportDetection = value;
    }

    [JsonProperty("IsSupportModuleUpdate")]
    public bool IsSupportModuleUpdate
    {
      get => _isSupportModuleUpdate;
      set => _isSupportModuleUpdate = value;
    }

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("Wifi")]
    public bool Wifi
    {
      get => _wifi;
      set => _wifi = value;
    }

    [JsonProperty("Wired")]
    public bool Wired
    {
      get => _wired;
      set => _wired = value;
    }

    [JsonProperty("AP")]
    public bool AP
    {
      get => _ap;
      set => _ap = value;
    }

    [JsonProperty("ApWall")]
    public bool IsSupportApWall
    {
      get => _isSupportApWall;
      set => _isSupportApWall = value;
    }

    [JsonProperty("APPower")]
    public bool ApPower
    {
      get => _apPower;
      set => _apPower = value;
    }

    [JsonProperty("Mobile")]
    public bool Mobile
    {
      get => _mobile;
      set => _mobile = value;
    }

    [JsonProperty("IsSupportNetworkCheck")]
    public bool IsSupportNetworkCheck
    {
      get => _isSupportNetworkCheck;
      set => _isSupportNetworkCheck = value;
    }

    [JsonProperty("IsSupportMultiDns")]
    public bool IsSupportMultiDns
    {
      get => _isSupportMultiDns;
      set => _isSupportMultiDns = value;
    }

    [JsonProperty("WiFiApSwitch")]
    public bool WiFiApSwitch
    {
      get => _WiFiApSwitch;
      set => _WiFiApSwitch = value;
    }

    [JsonProperty("WiredNetworkConnectionWifi")]
    public bool WiredNetworkConnectionWifi
    {
      get => _WiredNetworkConnectionWifi;
      set => _WiredNetworkConnectionWifi = value;
    }

    [JsonProperty("Apn")]
    public bool Apn
    {
      get => _apn;
      set => _apn = value;
    }

    [JsonProperty("AirPlane")]
    public bool AirPlane
    {
      get => _airPlane;
      set => _airPlane = value;
    }

    [JsonProperty("WorkStateFor4G")]
    public bool WorkStateFor4G
    {
      get => _workStateFor4G;
      set => _workStateFor4G = value;
    }

    [JsonProperty("NetStateFor4G")]
    public bool NetStateFor4G
    {
      get => _netStateFor4G;
      set => _netStateFor4G = value;
    }

    [JsonProperty("Restart4GModule")]
    public bool Restart4GModule
    {
      get => _restart4GModule;
      set => _restart4GModule = value;
    }

    [JsonProperty("Log4G")]
    public bool Log4G
    {
      get => _log4G;
      set => _log4G = value;
    }

    /// <summary>
    /// Serialized as IsSupportSimModeSwitch, not under the property name.
    /// </summary>
    [JsonProperty("IsSupportSimModeSwitch")]
    public bool IsSupportSimSwitch { get; set; }

    [JsonProperty("IsSupportGetModuleInfo")]
    public bool IsSupportModuleInfo { get; set; }

    [JsonProperty("IsSupportModuleVersionUpdate")]
    public bool IsSupportModuleVersionUpdate { get; set; }

    [JsonProperty("IsSupportApChannelSet")]
    public bool IsSupportApChannel { get; set; }

    [JsonProperty("HiddenSSID")]
    public bool HiddenSSID { get; set; }

    [JsonProperty("ApAutoChannel")]
    public bool IsApAutoChannel {
      get => _isApAutoChannel;
      set => _isApAutoChannel = value;
    }

    /// <summary>
    /// Written with a lowercase leading "i", unlike the other keys in this group.
    /// </summary>
    [JsonProperty("isSupportChannelList")]
    public bool IsSupportChannelList
    {
      get => _isSupportChannelList;
      set => _isSupportChannelList = value;
    }

    [JsonProperty("Log4GModule")]
    public bool Log4GModule {
      // Another gated flag: it reads false whenever the global gate is off, whatever was stored.
      get => _log4GModule && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
      set => _log4GModule = value;
    }
  }

  [DataContract]
  public class VideoSource
  {
    private bool _isSupport;
    private bool _hdmi;
    private bool _videoPolicy;
    private bool _timedSwitch;
    private bool _videoVersion2;
    /// <summary>
    /// Creates the nested groups so a standalone VideoSource serializes with Input, Output and
    /// VideoScale objects. SFConfigInfo's initializer later swaps in its own Input.
    /// </summary>
    public VideoSource()
    {
      InputSource = new Input();
      Outputource = new Output();
      VideoScale = new VideoScale();
    }
    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("Hdmi")]
    public bool Hdmi
    {
      get => _hdmi;
      set => _hdmi = value;
    }

    [JsonProperty("Input")]
    public Input InputSource { get; set; }

    /// <summary>
    /// The property is named Outputource but is written under the Output key.
    /// </summary>
    [JsonProperty("Output")]
    public Output Outputource { get; set; }

    [JsonProperty("VideoPolicy")]
    public bool VideoPolicy
    {
      get => _videoPolicy;
      set => _videoPolicy = value;
    }

    [JsonProperty("TimedSwitch")]
    public bool TimedSwitch
    {
      get => _timedSwitch;
      set => _timedSwitch = value;
    }

    /// <summary>
    /// Written as V2. SFConfigInfo's IsSupportWebsocket reads this flag directly, and
    /// IsSupportAspectRatioLockCapability also requires the global gate.
    /// </summary>
    [JsonProperty("V2")]
    public bool VideoVersion2
    {
      get => _videoVersion2;
      set => _videoVersion2 = value;
    }

    [JsonProperty("VideoScale")]
    public VideoScale VideoScale { get; set; }
  }

  [DataContract]
  public class VideoScale
  {
    private bool _scaleBoundary;

    [JsonProperty("FullScreen")]
    public bool FullScreen { get; set; }

    [JsonProperty("ScaleBoundary")]
    public bool ScaleBoundary
    {
      get => _scaleBoundary;
      set => _scaleBoundary = value;
    }
  }

  [DataContract]
  public class Input
  {
    private bool _isSupport;
    private bool _hdmi;
    /// <summary>
    /// HdmiFirst and HdmiScale start true, unlike the other flags in this group, so a plain new
    /// Input reports both as true.
    /// </summary>
    private bool _hdmiFirst = true;
    private bool _hdmiScale = true;//放大机型，不支持视频缩放

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("Hdmi")]
    public bool Hdmi
    {
      get => _hdmi;
      set => _hdmi = value;
    }

    [JsonProperty("HdmiFirst")]
    public bool HdmiFirst
    {
      get => _hdmiFirst;
      set => _hdmiFirst = value;
    }

    [JsonProperty("HdmiScale")]
    public bool HdmiScale
    {
      get => _hdmiScale;
      set => _hdmiScale = value;
    }
  }

  [DataContract]
  public class Output
  {
    private bool _isSupport;
    private bool _hdmiToLvds;

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("HdmiToLvds")]
    public bool HdmiToLvds
    {
      get => _hdmiToLvds;
      set => _hdmiToLvds = value;
    }
  }

  [DataContract]
  public class RadioFrequencyManage
  {
    private bool _isSupport;
    private bool _isSupportLoraInfo;
    private bool _isSupportProduct;

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("IsSupportLoraInfo")]
    public bool IsSupportLoraInfo
    {
      get => _isSupportLoraInfo;
      set => _isSupportLoraInfo = value;
    }

    [JsonProperty("IsSupportProduct")]
    public bool IsSupportProduct 
    {
      get => _isSupportProduct;
      set => _isSupportProduct = value;
    }
  }

  [DataContract]
  public class Monitoring
  {
    private bool _isSupport;
    private bool _clearMedia;
    private bool _memory;
    private bool _cpu;
    private bool _ambientBrightness;
    private bool _historyRecord;

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("ClearMedia")]
    public bool ClearMedia
    {
      get => _clearMedia;
      set => _clearMedia = value;
    }

    [JsonProperty("Memory")]
    public bool Memory
    {
      get => _memory;
      set => _memory = value;
    }

    [JsonProperty("CPU")]
    public bool CPU
    {
      get => _cpu;
      set => _cpu = value;
    }

    [JsonProperty("AmbientBrightness")]
    public bool AmbientBrightness
    {
      get => _ambientBrightness;
      set => _ambientBrightness = value;
    }

    [JsonProperty("HistoryRecord")]
    public bool HistoryRecord
    {
      // Same gate as SelfCheck: a stored true is reported only while
      // CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate is true.
      get => _historyRecord && CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
      set => _historyRecord = value;
    }

    [JsonProperty("NoLedOut")]
    public bool NoLedOut { get; set; }
  }

  [DataContract]
  public class TimeControl
  {
    private bool _isSupport;
    private bool _manual;
    private bool _ntp;
    private bool _lora;

    [JsonProperty("IsSupport")]
    public bool IsSupport
    {
      get => _isSupport;
      set => _isSupport = value;
    }

    [JsonProperty("Manual")]
    public bool Manual
    {
      get => _manual;
      set => _manual = value;
    }

    [JsonProperty("NTP")]
    public bool NTP
    {
      get => _ntp;
      set => _ntp = value;
    }

    [JsonProperty("Lora")]
    public bool Lora
    {
      get => _lora;
      set => _lora = value;
    }

    /// <summary>
    /// This flag and the auto-properties after it default to false, and SFConfigInfo's initializer
    /// does not set them.
    /// </summary>
    [JsonProperty("GPS")]
    public bool GPS { get; set; }

    [JsonProperty("NTPServer")]
    public bool NTPServer { get; set; }

    [JsonProperty("DayLightOffset")]
    public bool DayLightOffset { get; set; }

    [JsonProperty("UnifiedTimeZoneV1")]
    public bool UnifiedTimeZoneV1 { get; set; }

    [JsonProperty("UnifiedCommand")]
    public bool UnifiedCommand {  get; set; }
  }
}
