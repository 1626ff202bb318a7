using System.Threading.Tasks;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services;

/// <summary>
/// 上海网站相关
/// </summary>
public interface ICloudService
{
    /// <summary>
    /// 获取当前服务节点
    /// </summary>
    /// <returns></returns>
    Task<ServerNode> GetCurrentServerNodeAsync();

    /// <summary>
    /// 获取注销地址
    /// </summary>
    /// <returns></returns>
    Task<ServerNodeCollection> GetServerAddress();

    /// <summary>
    /// 登出
    /// </summary>
    Task<bool> LogoutAsync();
}
