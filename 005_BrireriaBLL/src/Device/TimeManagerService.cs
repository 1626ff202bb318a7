/*
 * Connects UI pages to one device's time settings. It keeps custom NTP server entries in a local
 * database and picks the cloud server list for the app language. It reads and writes time, zone,
 * DST, NTP, GPS and Lora radio settings through the device repositories. Every device call uses
 * callbacks: the repository result's Data goes to a success callback and its Code to an error
 * callback, and -2001 is reported when the needed repository is null. ApplyTimeConfigAsync applies
 * a whole time configuration, either as one unified CorrectTimeConfig call or as a legacy chain.
 * In both, each step starts only inside the previous step's success callback, so the first failure
 * ends the flow at onError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using Brireria.Core.Device.DAL.DbAccess;
using brireria.Core.Device.DAL.DBModel;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.NetWork.model;
using brireria.Core.Device.Control.TimeManager;
using Brireria.Core.Device.Control.TimeManager.Model;
using TimeZoneInfo = Brireria.Core.Device.Control.TimeManager.Model.TimeZoneInfo;
using Source = brireria.Core.Device.Control.CommonModel.Source;

namespace Brireria.Bll.Device
{
    public class TimeManagerService
    {
        /// <summary>
        /// Null when the parameterless constructor is used; both repositories then stay null, every
        /// device call reports -2001, and GetCloudNTPServerList returns null.
        /// </summary>
        private readonly DeviceModel _deviceModel;
        private readonly INetWorkRepository _netWorkRepository;
        private readonly ITimeMageManagerRepository _timeManagerRepository;
        /// <summary>
        /// 不绑定设备：只用本地数据库与云端的服务器列表（群组页面）
        /// </summary>
        public TimeManagerService() : this(null)
        {
        }

        /// <summary>
        /// Both repositories come from one DeviceControlRepositories built for this device; with a
        /// null device nothing is created, and only the database, list and display-name helpers do
        /// real work.
        /// </summary>
        public TimeManagerService(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
            if (_deviceModel != null)
            {
                var deviceControlRepositories = new DeviceControlRepositories(_deviceModel);
                _timeManagerRepository = deviceControlRepositories.TimeMageManagerRepository;
                _netWorkRepository = deviceControlRepositories.NetWorkRepository;
            }
        }

        #region 服务地址
        /// <summary>
        /// The cloud list is fetched synchronously; with no device, or a null reply, an empty
        /// ServerAddressList is used instead, so the language lookup below never sees null.
        /// </summary>
        public List<ServerAddress> GetCloudServerAddr()
        {
            // 服务器中所有的对时服务器列表
            var cloudServerList = GetCloudNTPServerList() ?? new ServerAddressList();
            // 获取当前的服务器地址
            return GetServerListForCurrentLanguage(cloudServerList);
        }

        /// <summary>
        /// 自定义NTP服务：<paramref name="serverValue"/> 为 IP/Mac 时使用数据库里弱关联的设备备注（<paramref name="deviceSn"/>）作展示名。
        /// </summary>
        /// <param name="deviceSn">子设备 SN 编码；空则不解析</param>
        /// <param name="serverValue">数据库中保存的同步对象端标识（地址或 Mac）</param>
        public static string ResolveNtpPeerDisplayName(string deviceSn, string serverValue)
        {
            // A blank SN means the entry is not tied to a device, so the stored address is shown
            // as is, with null turned into an empty string.
            if (string.IsNullOrWhiteSpace(deviceSn))
                return serverValue ?? string.Empty;
            // A device found by SN with a non-blank alias shows that alias. For example, SN "A1"
            // whose device alias is "Gate" gives "Gate", while an unknown SN or a blank alias
            // gives "A1" itself.
            if (DeviceListService.Instance.QueryDeviceModelsBySn(deviceSn, out var d) && d != null
                && !string.IsNullOrWhiteSpace(d.AliasName))
                return d.AliasName;
            return deviceSn;
        }

        /// <summary>
        /// 获取指定服务器总自定义服务器列表
        /// </summary>
        /// <returns></returns>
        public List<ServerAddress> GetServerListFromDB(bool isGetDeviceService = true, NTPServiceType? serviceType = null)
        {
            // Entries come out in the CreatedTime order set by QueryCustomServer.
            var serverAddressList = new List<ServerAddress>();
            var queryCustomServer = QueryCustomServer(serviceType);
            foreach (var serverAddress in queryCustomServer)
            {
                // These skips run only when no serviceType is given; with a type the database
                // query has already filtered the rows, so master-device and Lora entries of that
                // type are returned.
                if (!serviceType.HasValue && serverAddress.ServiceType == NTPServiceType.MasterDeviceService &&
                    !isGetDeviceService) continue;
                // Without a type, Lora entries are dropped whatever isGetDeviceService says.
                if (!serviceType.HasValue && serverAddress.ServiceType == NTPServiceType.LoraDeviceService)
                    continue; // Lora服务总时钟
                var isUserDefined = true;
                var addressDisplayName = serverAddress.address;
                // Only master-device entries that carry an SN count as device-backed: they are
                // marked not user-defined and named by the device alias, while every other entry
                // shows its raw address and is user-defined.
                if (serverAddress.ServiceType == NTPServiceType.MasterDeviceService &&
                    !string.IsNullOrEmpty(serverAddress.DeviceSN))
                {
                    isUserDefined = false;
                    addressDisplayName = ResolveNtpPeerDisplayName(serverAddress.DeviceSN, serverAddress.address);
                }

                // Every entry is returned as enabled, and the raw address always goes into Url
                // whatever the display name is.
                serverAddressList.Add(new ServerAddress()
                {
                    Name = addressDisplayName,
                    Url = serverAddress.address,
                    IsUserDefined = isUserDefined,
                    IsEnabled = true,
                    DeviceSN = serverAddress.DeviceSN,
                });
            }

            return serverAddressList;
        }

        /// <summary>
        /// Reads custom server rows from the local database, filtered by service type when one is
        /// given, and returns them as models sorted by CreatedTime, oldest first.
        /// </summary>
        private List<CustomServerModel> QueryCustomServer(NTPServiceType? serviceType = null)
        {
            var customServerModels = new List<CustomServerModel>();
            // 从数据库中获取自定义NTP服务
            IEnumerable<CustomServerEntity> customServerEntities;
            if (serviceType.HasValue)
            {
                // Both sides are cast to int, so rows match on the numeric enum value.
                customServerEntities = TimeManagerDBAccess.Instance.Select(x =>
                    ((int)x.ServiceType) == (int) serviceType.Value);
            }
            else
            {
                customServerEntities = TimeManagerDBAccess.Instance.Entities;
            }
            // A null entity set gives an empty list rather than an exception.
            if (customServerEntities != null)
            {
                foreach (var customServerEntity in customServerEntities)
                {
                    // UpdateTime is filled from CreatedTime, which is the sort key below; type is
                    // always 0.
                    customServerModels.Add(new CustomServerModel()
                    {
                        address = customServerEntity.Address,
                        UpdateTime = customServerEntity.CreatedTime,
                        type = 0,
                        ServiceType = customServerEntity.ServiceType,
                        DeviceSN = customServerEntity.DeviceSN,
                    });
                }
            }
            // OrderBy is deferred, so the loop copies the sorted sequence into a new list and
            // callers get a fixed snapshot.
            var endDate = customServerModels.OrderBy(model => model.UpdateTime);
            var serverAddressList = new List<CustomServerModel>();
            foreach (var model in endDate)
            {
                serverAddressList.Add(model);
            }
            return serverAddressList;
        }

        
        /// <summary>
        /// Maps the app language to a cloud list. JP, ES, FR and KR fall back to the English list
        /// when their own list is null, while ZH uses the Chinese list with no fallback.
        /// </summary>
        private List<ServerAddress> GetServerListForCurrentLanguage(ServerAddressList cloudServerList)
        {
            // 根据当前的语言环境,判断获取那个服务器地址
            var lanuage2AddressList = new Dictionary<string, List<ServerAddress>>()            
            {
                { "ZH", cloudServerList.CnAddressList},
                { "JP", cloudServerList.JPAddressList ?? cloudServerList.EnAddressList},
                { "ES", cloudServerList.ESAddressList ?? cloudServerList.EnAddressList},
                { "FR", cloudServerList.FRAddressList ?? cloudServerList.EnAddressList},
                { "KR", cloudServerList.KRAddressList ?? cloudServerList.EnAddressList}
            };
            
            // A language whose ToString() is not one of the five keys gets EnAddressList directly.
            if (!lanuage2AddressList.TryGetValue(CommonAppConfig.AppCurrentLanguage.ToString(), out var address)) return cloudServerList.EnAddressList;
            return address;
        }
        
        /// <summary>
        /// 添加自定义服务器
        /// </summary>
        /// <param name="customServerModel"></param>
        /// <returns></returns>
        public bool AddCustomServer(CustomServerEntity customServerModel)
        {
            // The bool from the database layer is returned unchanged.
            return TimeManagerDBAccess.Instance.AddOrUpdate(customServerModel);
        }

        /// <summary>
        /// 移除指定服务器
        /// </summary>
        public void DeletedServers(ServerAddress server, Action<bool> action, NTPServiceType? serviceType = null)
        {
            // The entity only serves as a delete key built from the URL; its time is just
            // DateTime.Now. ServiceType keeps what the constructor set unless a type is passed,
            // and the callback runs synchronously with the delete result.
            var customServerEntity = new CustomServerEntity(server.Url, DateTime.Now);
            if (serviceType.HasValue)
            {
                customServerEntity.ServiceType = serviceType.Value;
            }
            action.Invoke(TimeManagerDBAccess.Instance.DeleteServices(customServerEntity));
        }
        #endregion
        /// <summary>
        /// 获取设备无线管理参数
        /// </summary>
        /// <param name="onGetSuccess"></param>
        /// <param name="onGetError">错误码</param>
        public void GetRFInfo(Action<RFManageInfo> onGetSuccess, Action<object> onGetError)
        {
            // Success needs both IsSuccess and non-null Data; a successful reply with no data
            // still goes to onGetError with result.Code.
            if (_timeManagerRepository != null)
            {
                _timeManagerRepository.GetRFInfo(result =>
                {
                    if (result.IsSuccess && result.Data != null)
                    {
                        onGetSuccess(result.Data);
                    }
                    else
                    {
                        onGetError(result.Code);
                    }
                });
            }
            else
            {
                onGetError(-2001);
            }
        }
        
        /// <summary>
        /// 无线模块是否存在
        /// </summary>
        /// <param name="onGetSuccess"></param>
        /// <param name="onGetError"></param>
        public void GetHardwareExisted(Action<HardwareExisted> onGetSuccess, Action<int> onGetError)
        {
            // Unlike the time calls, this uses the network repository, so it reports -2001
            // whenever that repository is null.
            if (_netWorkRepository != null)
            {
                _netWorkRepository.GetHardwareExisted(result =>
                {
                    if (result.IsSuccess && result.Data != null)
                    {
                        onGetSuccess(result.Data);
                    }
                    else
                    {
                        onGetError(result.Code);
                    }
                });
            }
            else
            {
                onGetError(-2001);
            }
        }
        
        /// <summary>
        /// 4G模块信息
        /// </summary>
        /// <param name="onGetSuccess"></param>
        /// <param name="onGetError"></param>
        public void GetMobileNetInfo(Action<ModuleInfo> onGetSuccess, Action<int> onGetError)
        {
            // Same pattern as GetHardwareExisted: network repository, and Data must be non-null
            // for success.
            if (_netWorkRepository != null)
            {
                _netWorkRepository.GetMobileNetInfo(result =>
                {
                    if (result.IsSuccess && result.Data != null)
                    {
                        onGetSuccess(result.Data);
                    }
                    else
                    {
                        onGetError(result.Code);
                    }
                });
            }
            else
            {
                onGetError(-2001);
            }
        }
        
        /// <summary>
        /// 获取定位方式
        /// </summary>
        /// <param name="onGetSuccess"></param>
        /// <param name="onGetError"></param>
        public void GetGpsLocationConfig(Action<GPSLocationInfo> onGetSuccess, Action<int> onGetError)
        {
            // Reads through the network repository, while SetGps_Mode writes through the time
            // repository.
            if (_netWorkRepository != null)
            {
                _netWorkRepository.GetGpsLocationConfig(result =>
                {
                    if (result.IsSuccess && result.Data != null)
                    {
                        onGetSuccess(result.Data);
                    }
                    else
                    {
                        onGetError(result.Code);
                    }
                });
            }
            else
            {
                onGetError(-2001);
            }
        }
        
        /// <summary>
        /// 获取DST信息
        /// </summary>
        /// <param name="timeZoneInfo"></param>
        /// <param name="onGetSuccess"></param>
        /// <param name="onGetError">错误码</param>
        public void GetDSTInfo(TimeZoneInfo timeZoneInfo, Action<DSTInfo> onGetSuccess, Action<object> onGetError)
        {
            // timeZoneInfo is dereferenced before the request is built, so it must not be null.
            if (_timeManagerRepository == null)
            {
                onGetError(-2001);
                return;
            }

            // The request carries only the zone's TimeZone string, under the key "timeZone".
            var requestData = new Dictionary<string, string>() { { "timeZone", timeZoneInfo.TimeZone }, };
            _timeManagerRepository.GetDSTInfo(requestData, result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    onGetSuccess(result.Data);
                }
                else
                {
                    onGetError(result.Code);
                }
            });
        }
        
        /// <summary>
        /// 获取服务器开放的NTP服务器列表
        /// </summary>
        /// <returns></returns>
        private ServerAddressList GetCloudNTPServerList()
        {
            // 从服务器中获取对时服务器地址
            if (_timeManagerRepository == null) return null;
            // Called synchronously with two empty string arguments; the result, null included, is
            // passed on as is.
            var serverAddressList = _timeManagerRepository.GetCloudNTPServerList("", "");
            return serverAddressList;
        }

        /// <summary>
        /// 获取时区和时间
        /// </summary>
        /// <returns></returns>
        public void GetZone(Action<TimeAndZone> onGetSuccess, Action<int> onGetError)
        {
            // Same pattern as the other getters: a missing repository gives -2001, and a reply
            // with no Data counts as an error.
            if (_timeManagerRepository == null)
            {
                onGetError(-2001);
                return;
            }

            _timeManagerRepository.GetZone(result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    onGetSuccess(result.Data);
                }
                else
                {
                    onGetError(result.Code);
                }
            });
        }

        /// <summary>
        /// 获取设备的对时配置信息
        /// </summary>
        /// <returns></returns>
        public void GetCorrectTimeInfo(Action<CorrectTimeConfig> onGetSuccess, Action<int> onGetError)
        {
            // The legacy flow calls this for its read-modify-write of the correct-time config.
            if (_timeManagerRepository == null)
            {
                onGetError(-2001);
                return;
            }
            _timeManagerRepository.GetCorrectTimeInfo(result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    onGetSuccess(result.Data);
                }
                else
                {
                    onGetError(result.Code);
                }
            });
        }
        #region 设置参数
        /// <summary>
        /// 设置GPS模式
        /// </summary>
        /// <returns></returns>
        public void SetGps_Mode(GPSLocationInfo gpsLocationInfo, Action<object> onSetSuccess, Action<object> onSetError)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }
            // Unlike the other setters, success here also needs non-null Data, which is passed to
            // onSetSuccess.
            _timeManagerRepository.SetGps_Mode(gpsLocationInfo, result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    onSetSuccess(result.Data);
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }
        
        /// <summary>
        /// 设置NTP服务器
        /// </summary>
        /// <returns></returns>
        public void SetNTPInfo(Ntp config, Action onSetSuccess, Action<int> onSetError)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }
            
            // The config is logged by string interpolation, so what appears depends on Ntp's
            // ToString.
            NLogHelper.LogDebug(LogModuleType.Time, $"SetNTPInfo RequestData：{config}");
            _timeManagerRepository.SetNTPInfo(config, result =>
            {
                // Only IsSuccess is checked, and the reply's Data is not used.
                if (result.IsSuccess)
                {
                    onSetSuccess();
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }

        /// <summary>
        /// 设置NTP服务总开关
        /// </summary>
        /// <returns></returns>
        public void SetNTPServiceInfo(NTPServiceInfo config, Action onSetSuccess, Action<int> onSetError)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }

            NLogHelper.LogDebug(LogModuleType.Time, $"SetNTPServiceInfo RequestData：{config}");
            // As in SetNTPInfo, only IsSuccess decides the branch.
            _timeManagerRepository.SetNTPServiceInfo(config, result =>
            {
                if (result.IsSuccess)
                {
                    onSetSuccess();
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }
        
        /// <summary>
        /// 获取NTP服务总开关
        /// </summary>
        /// <returns></returns>
        public void GetNTPServiceInfo(Action<NTPServiceInfo> onGetSuccess, Action<int> onGetError)
        {
            if (_timeManagerRepository == null)
            {
                onGetError(-2001);
                return;
            }

            _timeManagerRepository.GetNTPServiceInfo(result =>
            {
                // The whole reply is logged before branching, so a null-Data failure can be told
                // apart from a device error code in the log.
                NLogHelper.LogInfo(LogModuleType.Time,
                    $"{_deviceModel?.Sn} GetNTPServiceInfo 回包 Code={result.Code}, IsSuccess={result.IsSuccess}, OriginalMessage={result.OriginalMessage}, OriginalData={result.OriginalData}, Data={iJsonConvert.SerializeObject(result.Data)}");
                if (result.IsSuccess && result.Data != null)
                {
                    onGetSuccess(result.Data);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Time,
                        $"{_deviceModel?.Sn} GetNTPServiceInfo 失败分支 Code={result.Code}（可能为 data 为空或反序列化失败）");
                    onGetError(result.Code);
                }
            });
        }

        /// <summary>
        /// 设置对时配置
        /// </summary>
        /// <returns></returns>
        public void SetCorrectTimeConfig<SetResult>(CorrectTimeConfig config, Action<SetResult> onSetSuccess,
            Action<int> onSetError)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }
            // Only IsSuccess is checked, so onSetSuccess may receive a null or default SetResult.
            _timeManagerRepository.SetCorrectTimeConfig<SetResult>(config, result =>
            {
                if (result.IsSuccess)
                {
                    onSetSuccess(result.Data);
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }

        /// <summary>
        /// 校准时间
        /// </summary>
        /// <returns></returns>
        public void CalibrateTime<SetResult>(Action<SetResult> onSetSuccess, Action<int> onSetError, long? calcUtc,
            TimeAndZone preset = null)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }

            TimeAndZone timeAndZone;
            // A preset is sent unchanged, and calcUtc is then ignored.
            if (preset != null)
            {
                timeAndZone = preset;
            }
            else
            {
                timeAndZone = new TimeAndZone();
                var now = DateTime.UtcNow;
                // With no preset, calcUtc is used if given; otherwise it is the current UTC time
                // in milliseconds since the Unix epoch. Ticks are 100 ns each, so 10,000,000 ticks
                // after the epoch give 1000. Only utcTimeMillis is set; the zone fields stay
                // unset.
                timeAndZone.utcTimeMillis = calcUtc ?? (long)new TimeSpan(now.Ticks - DateTime.UnixEpoch.Ticks).TotalMilliseconds;
            }

            _timeManagerRepository.CalibrateTime<SetResult>(timeAndZone, result =>
            {
                if (result.IsSuccess)
                {
                    onSetSuccess(result.Data);
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }

        /// <summary>
        /// 设置时区
        /// </summary>
        /// <returns></returns>
        public void SetZone<SetResult>(TimeAndZone timeAndZone, Action<SetResult> onSetSuccess, Action<int> onSetError)
        {
            if (_timeManagerRepository == null)
            {
                onSetError(-2001);
                return;
            }
            // Only IsSuccess is checked, so result.Data is passed on even when empty.
            _timeManagerRepository.SetZone<SetResult>(timeAndZone, result =>
            {
                if (result.IsSuccess)
                {
                    onSetSuccess(result.Data);
                }
                else
                {
                    onSetError(result.Code);
                }
            });
        }
        /// <summary>
        /// 应用对时配置（统一对时 或 多接口对时）
        /// </summary>
        public void ApplyTimeConfigAsync(DeviceModel device, TimeConfigOptions options, Action onSuccess, Action<int> onError)
        {
            // Works on the device passed in, not on this instance's device: each branch builds its
            // own TimeManagerService, so an unbound instance can call this. The return does not
            // mean the work is done; the outcome comes only through onSuccess or onError.
            if (device == null)
            {
                onError(-2001);
                return;
            }

            // The "== true" comparison turns a null at any level of the chain into false, so such
            // devices take the legacy path.
            var useUnified = device.SFConfig?.ConfigInfo?.TimeControl?.UnifiedCommand == true;
            if (useUnified)
                ApplyTimeConfigUnified(device, options, onSuccess, onError);
            else
                ApplyTimeConfigLegacy(device, options, onSuccess, onError);
        }

        private void ApplyTimeConfigUnified(DeviceModel device, TimeConfigOptions options, Action onSuccess, Action<int> onError)
        {
            NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 使用统一对时接口");
            var service = new TimeManagerService(device);

            // A manual sync with a time value calibrates first, and the zone travels in the same
            // call when SetZoneAfter is set and a zone ID is given.
            if (options.CorrectTimeType == TimeSyncType.Manual && options.UtcTimeMillis.HasValue)
            {
                var t = new TimeAndZone { utcTimeMillis = options.UtcTimeMillis.Value };
                if (options.SetZoneAfter && !string.IsNullOrEmpty(options.TimeZoneId))
                {
                    t.timeZone = options.TimeZoneId;
                    t.Gmt = options.TimeZoneGmt;
                }
                NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：CalibrateTime (手动对时)");
                // After calibration the correct-time config is sent only when the base device
                // config changed; otherwise the flow ends here. Calibration errors go straight to
                // onError.
                service.CalibrateTime<object>(_ =>
                {
                    NLogHelper.LogDebug(LogModuleType.Time, device.Sn + " CalibrateTime 成功");
                    // 手动对时成功后，仅在基准设备配置变化时才下发对时配置。
                    if (options.BaseDeviceConfigChanged)
                        ApplyUnifiedCorrectTimeConfig(service, device, options, onSuccess, onError, "手动对时-基准配置变更");
                    else
                    {
                        NLogHelper.LogDebug(LogModuleType.Time, device.Sn + " 手动对时：基准设备配置无变化，跳过 SetCorrectTimeConfig");
                        NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 对时应用完成");
                        onSuccess();
                    }
                }, onError, options.UtcTimeMillis, t);
                return;
            }

            // 统一接口：NTP服务总开关、GPS、LORA、NTP 由下发对象决定。
            ApplyUnifiedCorrectTimeConfig(service, device, options, onSuccess, onError, "统一对时");
        }

        /// <summary>
        /// Sends the built config, then calls SetZone only when SetZoneAfter is set and a zone ID
        /// is given. SetZone's success ends the flow and its errors go to onError; scene only
        /// labels log lines. After a manual calibration this can send the zone a second time.
        /// </summary>
        private static void ApplyUnifiedCorrectTimeConfig(TimeManagerService service, DeviceModel device, TimeConfigOptions options, Action onSuccess, Action<int> onError, string scene)
        {
            var correctConfig = BuildUnifiedCorrectTimeConfig(options);
            NLogHelper.LogDebug(LogModuleType.Time, $"{device.Sn} {scene} UnifiedCorrectTimeConfig RequestData：{iJsonConvert.SerializeObject(correctConfig)}");
            NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：SetCorrectTimeConfig (" + scene + ")");
            service.SetCorrectTimeConfig<object>(correctConfig, _ =>
            {
                NLogHelper.LogDebug(LogModuleType.Time, device.Sn + " " + scene + " SetCorrectTimeConfig 成功");
                if (options.SetZoneAfter && !string.IsNullOrEmpty(options.TimeZoneId))
                {
                    NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：SetZone (设置时区)");
                    service.SetZone<object>(new TimeAndZone { timeZone = options.TimeZoneId, Gmt = options.TimeZoneGmt },
                        __ => { NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 对时应用完成"); onSuccess(); }, onError);
                }
                else
                    onSuccess();
            }, code =>
            {
                NLogHelper.LogInfo(LogModuleType.Time, $"{device.Sn} {scene} SetCorrectTimeConfig 失败 {code}");
                onError(code);
            });
        }

        /// <summary>统一对时下发配置：仅表达此次下发对象。</summary>
        private static CorrectTimeConfig BuildUnifiedCorrectTimeConfig(TimeConfigOptions options)
        {
            // Marks the request as coming from the management PC platform and turns null strings
            // into "". NtpServer is then set only in two cases: NtpServerEnable true gives Enable
            // true with the port, and NtpServiceEnable explicitly false gives Enable false with
            // the port. When NtpServiceEnable is null and NtpServerEnable is false, it is left
            // unassigned.
            var cfg = new CorrectTimeConfig
            {
                Source = new Source(CommonEnum.PlatFormType.Management, CommonEnum.PlatForm.PC),
                Ntp = new Ntp
                {
                    Enable = options.NtpEnable,
                    Server = options.NtpServer ?? "",
                    NtpDeviceSN = options.NtpDeviceSN ?? "",
                    NtpLocal = options.NtpLocal
                },
                Gps = new Gps { Enable = options.GpsEnable },
                Lora = new Lora
                {
                    Enable = options.LoraEnable,
                    Mode = options.LoraMode,
                    GroupID = options.LoraGroupId ?? "",
                    Channel = options.LoraChannel,
                    Address = options.LoraAddress
                }
            };

            // 本地 NTP 服务开关
            if (options.NtpServerEnable)
                cfg.NtpServer = new NtpServerConfig { Enable = true, Port = options.NtpServerPort };
            else if (options.NtpServiceEnable == false)
                cfg.NtpServer = new NtpServerConfig { Enable = false, Port = options.NtpServerPort };

            // Enabled：表达“本次对时是否有上级时间来源”。
            if (options.NtpEnable || options.GpsEnable || options.LoraEnable)
                cfg.Enabled = true;
            else if (options.NtpServerEnable && !options.NtpEnable && !options.GpsEnable && !options.LoraEnable)
                cfg.Enabled = null; // 仅本地 NTP 服务变化，不用 Enabled 干扰上级时间源语义
            else if (!options.NtpEnable && !options.GpsEnable && !options.LoraEnable)
            {
                // Reached when no upstream source is on and the local NTP service is not being
                // switched on. For example, NTP, GPS and Lora all false with NtpServerEnable false
                // gives false; the same with NtpServerEnable true gives null from the branch
                // above.
                cfg.Enabled = false;
            }

            return cfg;
        }

        /// <summary>
        /// 多接口对时流程：关闭 Lora（按需）→ NTP → NTP 服务开关 → Lora 配置 → 手动对时 → 时区。
        /// </summary>
        private void ApplyTimeConfigLegacy(DeviceModel device, TimeConfigOptions options, Action onSuccess, Action<int> onError)
        {
            // Legacy order: optional Lora close, then NTP, NTP service switch, Lora settings,
            // manual time, and zone. Each local function calls the next from its success callback.
            NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 使用多接口对时流程");
            var service = new TimeManagerService(device);
            // The external device repository is used only for the RF (Lora) writes below.
            var deviceControlRepositories = new DeviceControlRepositories(device);
            var externalDeviceRepository = deviceControlRepositories.ExternalDeviceRepository;

            // Writes RF settings and runs onSetSuccess only when the write succeeds; a failure, or
            // a null repository (-2001), ends the whole flow through onError.
            void SetRfAndThen(RFManageInfo rf, Action onSetSuccess, string scene)
            {
                if (externalDeviceRepository == null) { onError(-2001); return; }
                var rfJson = iJsonConvert.SerializeObject(rf);
                NLogHelper.LogInfo(LogModuleType.Time, $"{device.Sn} ({device.IpAddress}) 调用接口：SetRFInfo [{scene}] RequestData：{rfJson}");
                externalDeviceRepository.SetRFInfo(rf, result =>
                {
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogInfo(LogModuleType.Time, $"{device.Sn} ({device.IpAddress}) 调用接口：SetRFInfo [{scene}] 成功");
                        onSetSuccess();
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Time, $"{device.Sn} ({device.IpAddress}) 调用接口：SetRFInfo [{scene}] 失败 Code={result.Code}");
                        onError(result.Code);
                    }
                });
            }

            // This is the first step of the chain.
            void ApplyCorrectTimeConfig()
            {
                // 按需先关闭 Lora 再继续
                if (options.CloseLoraFirst)
                {
                    // A non-null options.RfManageInfo is the same object the caller passed in, so
                    // this change also reaches the caller. The Lora step later starts from this
                    // disabled object.
                    var lora = options.RfManageInfo ?? new RFManageInfo();
                    lora.Enable = false;
                    SetRfAndThen(lora, () => ApplyNtp(), "关闭 Lora");
                }
                else
                {
                    ApplyNtp();
                }
            }

            // Runs after the NTP service step. ApplyLora wins over SetLoraSlaveOnly because its
            // branch returns first; if neither is set, no RF write is made.
            void ApplyLoraSettings()
            {
                if (options.ApplyLora)
                {
                    var lora = options.RfManageInfo ?? new RFManageInfo();
                    lora.Enable = true;
                    // Only ModeType.MASTER maps to master; every other value becomes SLAVE.
                    lora.Mode = options.LoraMode == ModeType.MASTER ? RFModel.MASTER : RFModel.SLAVE;
                    lora.GroupID = options.LoraGroupId ?? "";
                    lora.Channel = options.LoraChannel;
                    lora.Address = options.LoraAddress;
                    // 主机时 SynchroEnable.TimeEnable 与 Mode 为「与操作」关系，方可生效（[2.API_GPS_对时配置.md]）
                    if (lora.SynchroEnable == null)
                        lora.SynchroEnable = new SynchroEnable();
                    // SynchroEnable is created when missing, so TimeEnable is forced on in every
                    // ApplyLora case, slave mode included.
                    lora.SynchroEnable.TimeEnable = true;
                    SetRfAndThen(lora, () => ApplyManualTime(), "Lora 开启并配置主从/组播信息");
                    return;
                }
                if (options.SetLoraSlaveOnly)
                {
                    var lora = options.RfManageInfo ?? new RFManageInfo();
                    // Slave-only leaves the radio disabled but still records SLAVE mode.
                    lora.Enable = false;
                    lora.Mode = RFModel.SLAVE;
                    SetRfAndThen(lora, () => ApplyManualTime(), "仅设置 Lora 从机");
                    return;
                }
                ApplyManualTime();
            }

            // When Lora is applied, NTP writes are skipped entirely. Otherwise read-and-set
            // rewrites the device's whole correct-time config. Failing that, NTP is written only
            // to switch it off; an enabled NTP sends nothing in this step.
            void ApplyNtp()
            {
                if (options.ApplyLora)
                {
                    ApplyNtpService();
                    return;
                }

                if (options.UseReadAndSetConfig)
                {
                    NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：GetCorrectTimeInfo (读取对时配置)");
                    // Read-modify-write: the device's current config is read first, so the fields
                    // that AssembleCorrectTimeConfigFromRead leaves alone go back unchanged.
                    service.GetCorrectTimeInfo(config =>
                    {
                        var toSet = AssembleCorrectTimeConfigFromRead(config, options);
                        NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：SetCorrectTimeConfig (多接口对时)");
                        service.SetCorrectTimeConfig<object>(toSet, _ => ApplyNtpService(), code => onError(code));
                    }, code => onError(code));
                    return;
                }

                if (!options.NtpEnable)
                {
                    NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：SetNTPInfo (关闭 NTP)");
                    // The server string is still sent with the disable request, turned into ""
                    // when null.
                    service.SetNTPInfo(new Ntp { Enable = false, Server = options.NtpServer ?? "" }, () => ApplyNtpService(), code => onError(code));
                    return;
                }

                ApplyNtpService();
            }

            void ApplyNtpService()
            {
                // A null NtpServiceEnable means the switch is left as it is, so no call is made.
                if (options.NtpServiceEnable == null)
                {
                    ApplyLoraSettings();
                    return;
                }

                // A plain bool here sends the switch state even when it matches the device's
                // current value.
                var serverEnable = options.NtpServiceEnable.Value;
                NLogHelper.LogInfo(LogModuleType.Time, $"{device.Sn} 调用接口：SetNTPServiceInfo (Enable={serverEnable})");
                service.SetNTPServiceInfo(new NTPServiceInfo
                {
                    Enable = serverEnable,
                }, () => ApplyLoraSettings(), code => onError(code));
            }

            // Starts the chain. C# allows local functions to be used before they are declared, so
            // ApplyManualTime and ApplyZone below are reachable from the steps above.
            ApplyCorrectTimeConfig();

            void ApplyManualTime()
            {
                // As in the unified flow, the zone goes with the calibration when it is requested.
                if (options.CorrectTimeType == TimeSyncType.Manual && options.UtcTimeMillis.HasValue)
                {
                    var manualTimeZone = new TimeAndZone { utcTimeMillis = options.UtcTimeMillis.Value };
                    if (options.SetZoneAfter && !string.IsNullOrEmpty(options.TimeZoneId))
                    {
                        manualTimeZone.timeZone = options.TimeZoneId;
                        manualTimeZone.Gmt = options.TimeZoneGmt;
                    }
                    NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：CalibrateTime (手动对时)");
                    // On success the flow moves to ApplyZone, which always ends without SetZone
                    // for the manual type.
                    service.CalibrateTime<object>(_ => ApplyZone(), code => onError(code), options.UtcTimeMillis, manualTimeZone);
                    return;
                }
                ApplyZone();
            }

            void ApplyZone()
            {
                // The manual type always skips SetZone here, whether or not a calibration ran. For
                // example, Manual with no UtcTimeMillis and SetZoneAfter true sends neither a time
                // nor a zone.
                if (!options.SetZoneAfter || string.IsNullOrEmpty(options.TimeZoneId) || options.CorrectTimeType == TimeSyncType.Manual)
                {
                    NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 对时应用完成");
                    onSuccess();
                    return;
                }
                NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 调用接口：SetZone (设置时区)");
                service.SetZone<object>(new TimeAndZone { timeZone = options.TimeZoneId, Gmt = options.TimeZoneGmt },
                    _ => { NLogHelper.LogInfo(LogModuleType.Time, device.Sn + " 对时应用完成"); onSuccess(); }, code => onError(code));
            }
        }

        /// <summary>
        /// Changes readBack in place and returns the same instance, mixing the device's read values
        /// with the user's options.
        /// </summary>
        private static CorrectTimeConfig AssembleCorrectTimeConfigFromRead(CorrectTimeConfig readBack, TimeConfigOptions options)
        {
            // 若本地NTP开关打开但输入框为空，保留设备当前的NTP服务器地址
            var ntpServer = options.NtpServer ?? "";
            // Keeps the device's current server only when NtpLocal is on and the input is empty; a
            // null read-back server leaves "".
            if (options.NtpLocal && string.IsNullOrEmpty(ntpServer))
            {
                if (readBack.Ntp?.Server != null)
                    ntpServer = readBack.Ntp.Server;
            }
            
            // The read Ntp object is replaced rather than merged, so its values are not carried
            // over beyond the server kept above.
            readBack.Ntp = new Ntp
            {
                Enable = options.NtpEnable,
                Server = ntpServer,
                NtpDeviceSN = options.NtpDeviceSN ?? "",
                NtpLocal = options.NtpLocal,
            };
            // NTP 开启时不同时开启 GPS。
            if (readBack.Gps == null) readBack.Gps = new Gps();
            // NTP takes priority over GPS. For example, GpsEnable true with NtpEnable true sends
            // Gps.Enable false.
            readBack.Gps.Enable = options.GpsEnable && !options.NtpEnable;
            // The Lora state used here is the one read from the device, taken before the Lora
            // fields below are overwritten, and GpsEnable is taken from the options.
            readBack.Enabled = options.NtpEnable || (readBack.Lora?.Enable == true) || options.GpsEnable;
            // A missing Lora block is created so it can be filled in; Channel and Address are not
            // set here, so they keep their read values.
            if (readBack.Lora == null) readBack.Lora = new Lora();
            readBack.Lora.Enable = options.LoraEnable;
            readBack.Lora.Mode = options.LoraMode;
            readBack.Lora.GroupID = options.LoraGroupId ?? "";
            return readBack;
        }
        #endregion
    }
}
