using System;

namespace Brireria.Bll.Device;

/// <summary>
/// 待处理的设备更新类型
/// </summary>
[Flags]
internal enum PendingDeviceUpdateKind
{
    /// <summary>
    /// 无更新
    /// </summary>
    None = 0,
    /// <summary>
    /// 结构变化
    /// </summary>
    StructureChanged = 1,
    /// <summary>
    /// 仅状态变化
    /// </summary>
    StatusOnlyChanged = 2,
}
