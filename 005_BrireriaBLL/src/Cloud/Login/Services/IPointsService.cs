using System.Collections.Generic;
using System.Threading.Tasks;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services;

/// <summary>
/// 节目点数服务接口
/// </summary>
public interface IPointsService : ICloudService
{
    /// <summary>
    /// 查询余额
    /// </summary>
    /// <param name="timezone">时区，可选参数，为空时从服务节点获取</param>
    Task<int?> GetBalanceAsync(string timezone = null);

    /// <summary>
    /// 获取详情数据
    /// </summary>
    /// <param name="top">获取数量，默认20</param>
    /// <param name="skip">跳过数量，默认0</param>
    Task<(int TotalCount, List<CreditDetailItem> Items)?> GetDetailAsync(
        int top = 20, 
        int skip = 0);

    /// <summary>
    /// 查询节目单水印启用状态及水印位置
    /// </summary>
    Task<WatermarkResponse> GetWatermarkEnabledAsync();

    /// <summary>
    /// 设置节目单水印启用状态
    /// </summary>
    Task<bool> SetWatermarkEnabledAsync(bool enable, int watermarkPosition);
}
