using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device.QuickConfig.Models;

namespace Brireria.Bll.Device.QuickConfig;

/// <summary>
/// 快捷配置项处理器
/// </summary>
public interface IConfigHandler
{
    /// <summary>
    /// 从设备导出配置
    /// </summary>
    Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default);

    /// <summary>
    /// 向设备导入配置
    /// </summary>
    Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default);

    /// <summary>
    /// 校验配置项是否可用于设备
    /// </summary>
    bool Validate(DeviceModel device, IConfigItem configItem);

    /// <summary>
    /// 获取子项定义
    /// </summary>
    List<ConfigSubItemDefinition> GetSubItemDefinitions();
}
