/*
 * Builds device models from two sources, a UDP search reply and a stored database row, and writes
 * models back to rows. The search path marks a newly seen terminal as online but not logged in and
 * stamps it with the discovery time. The database path restores credentials, grouping and display
 * settings, but always starts the device as offline. Several fields exist on only one side:
 * IpBeans and the time stamps are set only by the search path, Token, Password, OrderIndex and
 * DeviceGroupId only by the database path, and Status is never written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.DAL.DBModel;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Util
{
    /// <summary>
    /// 设备模型与搜索应答、数据库实体之间的转换
    /// </summary>
    public static class DeviceModelConvert
    {
        /// <summary>
        /// UDP 搜索应答转为设备模型，IP 取应答的来源地址
        /// </summary>
        public static DeviceModel DeviceModelBySearch(SearchResultDeviceModel search, string ipAddress)
        {
            // Read once so that TimeOfDiscovery, CreatedTime and UpdateTime hold the identical
            // local time; separate DateTime.Now calls could differ by a few ticks.
            var now = DateTime.Now;
            // DeviceType is fixed to Terminal regardless of the reply. The IP is taken from the
            // ipAddress argument, not from any field of the reply, and Token and Password are left
            // unset.
            return new DeviceModel
            {
                ProductName = search.productName,
                Platform = search.platform,
                Sn = search.sn,
                ScreenWidth = search.width,
                ScreenHeight = search.height,
                AliasName = search.aliasName,
                Key = search.key,
                FtpPort = search.ftpPort,
                TcpPort = search.tcpPort,
                SyssetFtpPort = search.syssetFtpPort,
                SyssetTcpPort = search.syssetTcpPort,
                ModelId = search.modelId,
                Privacy = search.privacy,
                TerminalEntrancePortHttps = search.terminalEntrancePortHttps,
                TerminalEntrancePortWebSocket = search.terminalEntrancePortWebSocket,
                MaxWidth = search.maxWidth,
                IpBeans = search.ipBeans,
                IpAddress = ipAddress,
                DeviceType = DeviceType.Terminal,
                Status = DeviceStatus.OnlineNotLogged,
                TimeOfDiscovery = now,
                CreatedTime = now,
                UpdateTime = now
            };
        }

        /// <summary>
        /// 数据库实体转为设备模型，未重新发现前为离线
        /// </summary>
        public static DeviceModel DeviceModelByDB(DeviceModelEntity entity)
        {
            // The entity's Width and Height fill ScreenWidth and ScreenHeight. TimeOfDiscovery,
            // CreatedTime, UpdateTime and IpBeans are not assigned here, so a model loaded this
            // way has whatever defaults DeviceModel gives them.
            return new DeviceModel
            {
                ProductName = entity.ProductName,
                Platform = entity.Platform,
                Sn = entity.Sn,
                ScreenWidth = entity.Width,
                ScreenHeight = entity.Height,
                AliasName = entity.AliasName,
                Key = entity.Key,
                FtpPort = entity.FtpPort,
                TcpPort = entity.TcpPort,
                SyssetFtpPort = entity.SyssetFtpPort,
                SyssetTcpPort = entity.SyssetTcpPort,
                TerminalEntrancePortHttps = entity.TerminalEntrancePortHttps,
                TerminalEntrancePortWebSocket = entity.TerminalEntrancePortWebSocket,
                ModelId = entity.ModelId,
                Privacy = entity.Privacy,
                IpAddress = entity.IpAddress,
                Token = entity.Token,
                Password = entity.Password,
                OrderIndex = entity.OrderIndex,
                IsAppointIp = entity.IsAppointIp,
                AutoLogin = entity.AutoLogin,
                DisplayWidth = entity.DisplayWidth,
                DisplayHeight = entity.DisplayHeight,
                MaxWidth = entity.MaxWidth,
                DeviceGroupId = entity.DeviceGroupId,
                DeviceType = entity.DeviceType,
                Status = DeviceStatus.Offline
            };
        }

        public static DeviceModelEntity DeviceModelToDB(DeviceModel deviceModel)
        {
            // Inverse of DeviceModelByDB over the same fields, with ScreenWidth and ScreenHeight
            // stored as Width and Height. Status, the three time stamps and IpBeans are not
            // copied, so saving a model drops them, and reloading it reports Offline.
            return new DeviceModelEntity
            {
                ProductName = deviceModel.ProductName,
                Platform = deviceModel.Platform,
                Sn = deviceModel.Sn,
                Width = deviceModel.ScreenWidth,
                Height = deviceModel.ScreenHeight,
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
                OrderIndex = deviceModel.OrderIndex,
                IsAppointIp = deviceModel.IsAppointIp,
                AutoLogin = deviceModel.AutoLogin,
                DisplayWidth = deviceModel.DisplayWidth,
                DisplayHeight = deviceModel.DisplayHeight,
                MaxWidth = deviceModel.MaxWidth,
                DeviceGroupId = deviceModel.DeviceGroupId,
                DeviceType = deviceModel.DeviceType
            };
        }

        public static List<DeviceModelEntity> DeviceModelToDB(IEnumerable<DeviceModel> deviceModels)
        {
            // Maps each model eagerly through the single-item overload; a null sequence throws
            // ArgumentNullException from Select.
            return deviceModels.Select(DeviceModelToDB).ToList();
        }
    }
}
