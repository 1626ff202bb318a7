using System.Threading.Tasks;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services;

/// <summary>
/// 云端AI智能体服务接口
/// </summary>
public interface ICloudAiAgentService : ICloudService
{
    /// <summary>
    /// 查询AIGC等待中任务的数量
    /// </summary>
    /// <returns>等待中的任务数量，查询失败时返回null</returns>
    Task<QueryWaitAigcStatusResponse> QueryAigcWaitStatus();
    /// <summary>
    /// 取消等待中的任务
    /// </summary>
    /// <returns>取消结果，成功返回true，失败返回false，网络异常时返回null</returns>
    Task<bool?> CancelWaitAgicTask();
}
