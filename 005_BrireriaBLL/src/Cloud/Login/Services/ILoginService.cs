using System.Threading.Tasks;
using Config.Models;
using Brireria.BLL.Cloud.Login.Models;

namespace Brireria.BLL.Cloud.Login.Services;


/// <summary>
/// Cloud sign-in contract. Call UpdateSelectServerNode before LoginAsync or GotoBrowserLoginPage so
/// requests go to the chosen node; the refresh methods report success as a bool and skip work
/// unless needed or forceUpdate is true.
/// </summary>
public interface ILoginService : ICloudService
{
    /// <summary>
    /// 在登录前更新服务节点信息 
    /// </summary>
    void UpdateSelectServerNode(ServerNode serverNode);

    /// <summary>
    /// 登录接口
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    Task<LoginResult> LoginAsync(LoginRequest request);

    /// <summary>
    /// 当前是否处于登录状态
    /// </summary>
    /// <returns></returns>
    bool IsLoggedIn();

    /// <summary>
    /// 获取当前登录的用户信息
    /// </summary>
    /// <returns></returns>
    CloudUserInfo GetCurrentUser();

    /// <summary>
    /// ARPlayer登录上海
    /// </summary>
    /// <returns></returns>
    Task<bool> LoginByKeyAndTokenAsync(string key, string token);

    /// <summary>
    /// 在浏览器种打开登录界面
    /// </summary>
    void GotoBrowserLoginPage(ServerNode serverNode);
    
    /// <summary>
    /// 刷新Token
    /// </summary>
    /// <returns></returns>
    Task<bool> RefreshTokenIfNeededAsync(bool forceUpdate = false);

    /// <summary>
    /// 刷新用户信息
    /// </summary>
    /// <param name="forceUpdate"></param>
    /// <returns></returns>
    Task<bool> RefreshUserInfoAsync(bool forceUpdate = false);
}
