/*
 * Pairs the device groups and devices given to the constructor behind get-only properties; the
 * lists are stored as passed, without copying or null checks.
 */
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Device
{
    /// <summary>
    /// 设备启动 DTO 快照
    /// </summary>
    public sealed class DeviceStartupSnapshot
    {
        public DeviceStartupSnapshot(IReadOnlyList<DeviceGroupModel> groups, IReadOnlyList<DeviceModel> devices)
        {
            Groups = groups;
            Devices = devices;
        }

        public IReadOnlyList<DeviceGroupModel> Groups { get; }

        public IReadOnlyList<DeviceModel> Devices { get; }
    }
}
