/*
 * Extension methods on DeviceModel that answer capability questions from its product name,
 * firmware version, model id and SFConfig capability set, plus helpers that build an image URL, an
 * FTP password and a property-by-property copy. Several checks chain together. IsSupport sorts the
 * device into a family through IsTuDevice, IsJtDevice and IsTbDevice, and IsJtDevice reuses
 * GetIsSupportProtocolDebugging. GetIsSupportPlayLog requires IsSupport first. The 4G log check
 * comes in two forms: GetIsSupportFourGLog reads only the capability set, while
 * CheckIsSupportFourGLogAsync applies the same gates, then asks the device for its mobile module
 * and reports through a callback.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Control.NetWork;

namespace brireria.Core.Device.Model.Device
{
    public static class DeviceModelExtension
    {
        /// <summary>
        /// Model ids listed here are the only ones IsSupportScreenConfigFromModelId reports as
        /// lacking screen configuration; every other id counts as supported.
        /// </summary>
        private static readonly List<int> IsNotSupportScreenConfigModelIds = new()
        {
            38410,
            38411,
            38444,
            38451,
            38453
        };

        /// <summary>
        /// Builds a new DeviceModel by assigning each listed property from the source; any property
        /// not named in the initializer keeps whatever a new DeviceModel starts with, so a property
        /// added to DeviceModel must also be added here to survive the copy.
        /// </summary>
        public static DeviceModel Copy(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException(nameof(deviceModel));
            }

            return new DeviceModel()
            {
                ProductName = deviceModel.ProductName,
                Platform = deviceModel.Platform,
                Sn = deviceModel.Sn,
                ScreenWidth = deviceModel.ScreenWidth,
                ScreenHeight = deviceModel.ScreenHeight,
                AliasName = deviceModel.AliasName,
                Key = deviceModel.Key,
                FtpPort = deviceModel.FtpPort,
                TcpPort = deviceModel.TcpPort,
                SyssetFtpPort = deviceModel.SyssetFtpPort,
                SyssetTcpPort = deviceModel.SyssetTcpPort,
                TerminalEntrancePortHttps = deviceModel.TerminalEntrancePortHttps,
                TerminalEntrancePortWebSocket = deviceModel.TerminalEntrancePortWebSocket,
                ModelId = deviceModel.ModelId,
                Privacy = deviceModel.Privacy,
                IpAddress = deviceModel.IpAddress,
                Token = deviceModel.Token,
                Password = deviceModel.Password,
                TimeOfDiscovery = deviceModel.TimeOfDiscovery,
                LastArpTime = deviceModel.LastArpTime,
                DeviceGroupId = deviceModel.DeviceGroupId,
                OrderIndex = deviceModel.OrderIndex,
                IsAppointIp = deviceModel.IsAppointIp,
                CreatedTime = deviceModel.CreatedTime,
                UpdateTime = deviceModel.UpdateTime,
                AutoLogin = deviceModel.AutoLogin,
                Status = deviceModel.Status,
                IsIpValid = deviceModel.IsIpValid,
                Version = deviceModel.Version,
                SFConfig = deviceModel.SFConfig,
                user = deviceModel.user,
                TrafficPort = deviceModel.TrafficPort,
                IsBizLogicConnected = deviceModel.IsBizLogicConnected,
                IsSyssetConnected = deviceModel.IsSyssetConnected,
                IpBeans = deviceModel.IpBeans,
                DisplayWidth = deviceModel.DisplayWidth,
                DisplayHeight = deviceModel.DisplayHeight,
                MaxWidth = deviceModel.MaxWidth,
                DeviceType = deviceModel.DeviceType
            };
        }

        public static bool IsSupportScreenConfigFromModelId(this DeviceModel deviceModel)
        {
            // Negated membership test: a ModelId of 38410 returns false, and an id absent from the
            // list returns true.
            return !IsNotSupportScreenConfigModelIds.Contains(deviceModel.ModelId);
        }

        /// <summary>
        /// Decides whether the device meets the minimum firmware for its family; a missing model or
        /// Version fails at once, as does an HTTPS entrance port different from
        /// DeviceModel.TERMINALENTRANCEPORTHTTPS.
        /// </summary>
        public static bool IsSupport(this DeviceModel deviceModel)
        {
            if (deviceModel == null || deviceModel.Version == null)
            {
                return false;
            }
            if (deviceModel.TerminalEntrancePortHttps != DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                NLogHelper.LogInfo($"unsupport deviceModel.TerminalEntrancePortHttps = {deviceModel.TerminalEntrancePortHttps}");
                return false;
            }

            // Families are tested in the order TU, JT, TB, so a device matching TU never reaches
            // the JT threshold; each family compares SystemVersionName against its own minimum
            // through StringHelper.IsVersionGreater, so a TU device, for example, is judged
            // against 1.6.0.
            var version = deviceModel.Version.SystemVersionName;
            if (IsTuDevice(deviceModel))
            {
                return StringHelper.IsVersionGreater(version, "1.6.0");
            }
            else if (IsJtDevice(deviceModel))
            {
                return StringHelper.IsVersionGreater(version, "1.15.0");
            }
            else if (IsTbDevice(deviceModel))
            {
                return StringHelper.IsVersionGreater(version, "4.7.4");
            }
            // A device in none of the three families is logged and accepted, so only the known
            // families face a version threshold.
            NLogHelper.LogInfo($"unsupport 其他情况 {deviceModel.Sn} {deviceModel.ProductName} {deviceModel.Version.SystemVersion}");
            return true;
        }

        /// <summary>
        /// Protocol debugging counts as supported when the capability set's Protocol_Debugging flag
        /// is set, or, when there is no capability set at all, when the product name starts with JT
        /// in any letter case.
        /// </summary>
        public static bool GetIsSupportProtocolDebugging(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                NLogHelper.LogInfo("GetIsSupportProtocolDebugging deviceModel is null, return false");
                return false;
            }
            
            var isFromSFConfig = deviceModel.SFConfig?.ConfigInfo?.Traffic?.Protocol_Debugging == true;
            // The name fallback applies only while SFConfig is null; once a capability set exists,
            // its flag alone decides, so a JT-named product whose capability set has the flag off
            // returns false.
            var isJTProduct = deviceModel.SFConfig == null && 
                              !string.IsNullOrEmpty(deviceModel.ProductName) && 
                              deviceModel.ProductName.StartsWith("JT", StringComparison.OrdinalIgnoreCase);
            
            return isFromSFConfig || isJTProduct;
        }

        /// <summary>
        /// Same shape as GetIsSupportProtocolDebugging, but it reads
        /// Traffic.IsSupportProtocolDebugging, which also requires the app-wide capability gate;
        /// with the gate off, a device that has a capability set returns false even when
        /// Protocol_Debugging is true, while the JT name fallback is not gated.
        /// </summary>
        public static bool GetIsSupportRealTimeLog(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return false;
            }

            var isFromSFConfig = deviceModel.SFConfig?.ConfigInfo?.Traffic?.IsSupportProtocolDebugging == true;
            var isJTProduct = deviceModel.SFConfig == null && 
                              !string.IsNullOrEmpty(deviceModel.ProductName) && 
                              deviceModel.ProductName.StartsWith("JT", StringComparison.OrdinalIgnoreCase);
            
            return isFromSFConfig || isJTProduct;
        }

        public static bool GetIsSupportMonitoringControl(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                NLogHelper.LogInfo("GetIsSupportMonitoringControl deviceModel is null, return false");
                return false;
            }

            // Each null link in the chain yields null, and comparing with true turns that into
            // false.
            var result = deviceModel.SFConfig?.ConfigInfo?.Traffic?.Monitoring_Control == true;

            NLogHelper.LogInfo($"GetIsSupportMonitoringControl {deviceModel.Sn} {result}");

            return result;
        }

        public static bool GetIsStoragePath(this DeviceModel deviceModel)
        {
            try
            {
                // Any exception from reading the chain or from logging is caught and turned into
                // false.
                bool b = deviceModel.SFConfig?.ConfigInfo?.UGConfig?.GetStoragePathByType == true;
                NLogHelper.LogInfo(LogModuleType.File, $"{deviceModel.Sn} GetIsStoragePath 返回结果: {b}");
                return b;

            }
            catch (System.Exception ex)
            {
                NLogHelper.LogError(LogModuleType.File, deviceModel.Sn + " GetIsStoragePath Ex", ex);
                return false;
            }
        }

        public static string GetImageUrl(this DeviceModel deviceModel, string remotePath)
        {
            return "https://" + deviceModel.IpAddress + ":" + deviceModel.TerminalEntrancePortHttps + "/" + remotePath;
        }

        /// <summary>
        /// Builds the FTP password as an 8-character chip id, an @ and the device Key; it returns
        /// null when Key is empty or when any step throws, and either case is logged.
        /// </summary>
        public static String GetFtpPassword(this DeviceModel deviceModel)
        {
            String password = null;
            try
            {
                if (String.IsNullOrEmpty(deviceModel.Key))
                {
                    NLogHelper.LogError(LogModuleType.InfoSys, deviceModel.Sn + " GetFtpPassword Key IsNullOrEmpty");
                    return null;
                }
                // The chip id is the serial number's last 8 characters, or the serial left-padded
                // with zeros: serial ABCDEFGHIJ gives CDEFGHIJ, and serial 123 gives 00000123, so
                // the password becomes 00000123@ followed by the Key.
                String chipID = deviceModel.Sn;
                if (chipID.Length >= 8)
                {
                    chipID = chipID.Substring(chipID.Length - 8, 8);
                }
                else
                {
                    chipID = chipID.PadLeft(8, '0');
                }
                password = chipID + "@" + deviceModel.Key;
                
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.File, deviceModel.Sn + " GetFtpPassword Ex", e);
            }
            return password;
        }

        /// <summary>
        /// A product name starting with TU or TV decides on its own; otherwise the capability set's
        /// TU_PRODUCT flag is used, and a missing capability set means false.
        /// </summary>
        public static bool IsTuDevice(this DeviceModel deviceModel)
        {
            if (deviceModel.ProductName.StartsWith("TU") || deviceModel.ProductName.StartsWith("TV"))
            {
                return true;
            }
            return deviceModel.SFConfig?.ConfigInfo.TU_PRODUCT ?? false;
        }

        /// <summary>
        /// A JT device is defined as one that supports protocol debugging, so it inherits both the
        /// capability flag and the JT-name fallback.
        /// </summary>
        public static bool IsJtDevice(this DeviceModel deviceModel)
        {
            return GetIsSupportProtocolDebugging(deviceModel);
        }

        public static bool IsTbDevice(this DeviceModel deviceModel)
        {
            // Any other product name starting with T, after TU/TV and JT devices are excluded,
            // counts as TB.
            return deviceModel.ProductName.StartsWith("T") && !IsTuDevice(deviceModel) && !IsJtDevice(deviceModel);
        }

        public static bool IsHDMIInSupport(this DeviceModel deviceModel)
        {
            // A null SFConfig short-circuits the chain to null, which the ?? turns into false.
            bool b = deviceModel.SFConfig?.ConfigInfo.PlayManager.MediaHdmi ?? false;
            NLogHelper.LogInfo($"IsHDMIInSupport {deviceModel.Sn} {b}");
            return b;
        }

        public static bool IsEnvironmentMediaSupport(this DeviceModel deviceModel)
        {
            bool b = deviceModel.SFConfig?.ConfigInfo.PlayManager.EnvironmentalMedia ?? false;
            NLogHelper.LogInfo($"IsEnvironmentMediaSupport {deviceModel.Sn} {b}");
            return b;
        }

        public static bool IsRealScreenResolutionSupport(this DeviceModel deviceModel)
        {
            bool b = deviceModel.SFConfig?.ConfigInfo.ScreenConfig.RealScreenResolution ?? false;
            NLogHelper.LogDebug($"[ScreenResolution] IsRealScreenResolutionSupport {deviceModel.Sn} {b}");
            return b;
        }

        public static bool IsSupportPageDuration(this DeviceModel deviceModel)
        {
            // Returns false without logging when there is no model, SFConfig or ConfigInfo.
            if (deviceModel?.SFConfig?.ConfigInfo == null) return false;
            bool b = deviceModel.SFConfig?.ConfigInfo.PlayManager.IsSupportPageDuration ?? false;
            NLogHelper.LogInfo($"IsSupportPageDuration {deviceModel.Sn} {b}");
            return b;
        }

        public static bool IsSupportSingleLinePageSwitch(this DeviceModel deviceModel)
        {
            if (deviceModel?.SFConfig?.ConfigInfo == null) return false;
            bool b = deviceModel.SFConfig.ConfigInfo.PlayManager.SingleLinePageSwitch;
            NLogHelper.LogInfo($"IsSupportSingleLinePageSwitch {deviceModel.Sn} {b}");
            return b;
        }

        /// <summary>
        /// A null SupportRegion list means no restriction and returns true; otherwise the device
        /// needs a GLOBAL entry or an entry equal to the region of the app's current language.
        /// </summary>
        public static bool IsSupportCurrentRegion(this DeviceModel device)
        {
            var supportRegion = device.Version?.SupportRegion;
            if (supportRegion != null)
            {
                return supportRegion.Any(x => x.Region == "GLOBAL") || supportRegion.Any(x => x.Region == CommonAppConfig.AppCurrentLanguage.GetRegion());
            }

            return true;
        }

        /// <summary>
        /// 是否支持下载节目压缩协议
        /// </summary>
        public static bool GetIsSupportDownLoadProgramProtocol(this DeviceModel deviceModel)
        {
            // Relies on && short-circuiting, so ConfigInfo is read only when SFConfig exists.
            return deviceModel.SFConfig != null && deviceModel.SFConfig.ConfigInfo.PlayManager.ProgramCompress;
        }

        public static bool GetIsSupportProgramCompressPartialUpdate(this DeviceModel deviceModel)
        {
            // Partial update of compressed programs needs the compressed download protocol first;
            // that call also guarantees SFConfig is non-null before the second read.
            return GetIsSupportDownLoadProgramProtocol(deviceModel) && deviceModel.SFConfig.ConfigInfo.PlayManager.ProgramCompressPartialUpdate;
        }


        /// <summary>
        /// Play logs need both IsSupport (the family firmware threshold and the HTTPS port) and the
        /// capability set's Playlog flag.
        /// </summary>
        public static bool GetIsSupportPlayLog(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                return false;
            }

            if (!IsSupport(deviceModel))
            {
                return false;
            }

            return deviceModel.SFConfig?.ConfigInfo?.Playlog == true;
        }

        /// <summary>
        /// Reads only the capability set: the result is true exactly when SFConfig, ConfigInfo and
        /// Network all exist and Log4GModule is set, and each false path logs which part was
        /// missing or off.
        /// </summary>
        public static bool GetIsSupportFourGLog(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                NLogHelper.LogInfo("4G日志：GetIsSupportFourGLog 设备为空，返回false");
                return false;
            }

            if (deviceModel.SFConfig == null ||
                deviceModel.SFConfig.ConfigInfo == null ||
                deviceModel.SFConfig.ConfigInfo.Network == null)
            {
                NLogHelper.LogInfo($"4G日志：GetIsSupportFourGLog 能力集不完整，设备SN: {deviceModel.Sn}，SFConfig: {deviceModel.SFConfig != null}，ConfigInfo: {deviceModel.SFConfig?.ConfigInfo != null}，Network: {deviceModel.SFConfig?.ConfigInfo?.Network != null}，返回false");
                return false;
            }

            var log4GModule = deviceModel.SFConfig.ConfigInfo.Network.Log4GModule;
            NLogHelper.LogInfo($"4G日志：GetIsSupportFourGLog 设备SN: {deviceModel.Sn}，Network.Log4GModule: {log4GModule}");

            if (!log4GModule)
            {
                NLogHelper.LogInfo($"4G日志：GetIsSupportFourGLog 设备SN: {deviceModel.Sn}，Log4GModule=false，返回false");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asynchronous variant that applies the same capability gates as GetIsSupportFourGLog,
        /// then asks the device for its mobile network module; the callback receives one result on
        /// each path, and a null callback is tolerated.
        /// </summary>
        public static void CheckIsSupportFourGLogAsync(this DeviceModel deviceModel, Action<bool> callback)
        {
            if (deviceModel == null)
            {
                NLogHelper.LogInfo("4G日志：CheckIsSupportFourGLogAsync 设备为空，返回false");
                callback?.Invoke(false);
                return;
            }

            if (deviceModel.SFConfig == null ||
                deviceModel.SFConfig.ConfigInfo == null ||
                deviceModel.SFConfig.ConfigInfo.Network == null)
            {
                NLogHelper.LogInfo($"4G日志：CheckIsSupportFourGLogAsync 能力集不完整，设备SN: {deviceModel.Sn}，返回false");
                callback?.Invoke(false);
                return;
            }

            if (!deviceModel.SFConfig.ConfigInfo.Network.Log4GModule)
            {
                NLogHelper.LogInfo($"4G日志：CheckIsSupportFourGLogAsync 设备SN: {deviceModel.Sn}，Log4GModule=false，返回false");
                callback?.Invoke(false);
                return;
            }

            // A new DeviceControlRepositories is created for this query; if it offers no network
            // repository, the answer is false without contacting the device.
            var deviceControlRepo = new DeviceControlRepositories(deviceModel);
            var networkRepo = deviceControlRepo.NetWorkRepository;

            if (networkRepo == null)
            {
                NLogHelper.LogWarn($"4G日志：CheckIsSupportFourGLogAsync NetWorkRepository为空，设备SN: {deviceModel.Sn}，返回false");
                callback?.Invoke(false);
                return;
            }

            networkRepo.GetMobileNetInfo(result =>
            {
                // A missing result, a failed call or missing data all count as unsupported.
                if (result == null || !result.IsSuccess || result.Data == null)
                {
                    NLogHelper.LogWarn($"4G日志：CheckIsSupportFourGLogAsync 获取模块信息失败，设备SN: {deviceModel.Sn}，Code: {result?.Code}，Message: {result?.Message}");
                    callback?.Invoke(false);
                    return;
                }

                // Only a ModuleTypeCode of 3 reports support; any other code passes false to the
                // callback.
                var is4GModule = result.Data.ModuleTypeCode == 3;
                NLogHelper.LogInfo($"4G日志：CheckIsSupportFourGLogAsync 设备SN: {deviceModel.Sn}，moduleType: {result.Data.ModuleTypeCode}，model: {result.Data.ModuleType}，支持: {is4GModule}");
                callback?.Invoke(is4GModule);
            });
        }

    }
}
