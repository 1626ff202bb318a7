using System.Linq;
using System.Threading.Tasks;
using Config;
using Config.Models;
using Brireria.Base.Log;
using Brireria.BLL.Cloud.Login.Services;

namespace Brireria.UI.Cloud.Login
{
    /// <summary>
    /// The program's one entry to the cloud sign-in: state, sign-in through the browser (the browser
    /// hands back key and token through the custom-protocol start), token and user refresh, sign-out,
    /// and the AI watermark settings of the signed-in account.
    /// </summary>
    public class CloudLoginManager
    {
        private static readonly System.Lazy<CloudLoginManager> _instance = new(() => new CloudLoginManager());

        public static CloudLoginManager Instance => _instance.Value;

        private readonly CloudLoginService _loginService = new CloudLoginService();
        private readonly PointsService _pointsService = new PointsService();

        private CloudLoginManager()
        {
        }

        public bool IsLoggedIn()
        {
            return _loginService.IsLoggedIn();
        }

        public CloudUserInfo? GetCurrentUser()
        {
            return _loginService.GetCurrentUser();
        }

        public void Logout()
        {
            _ = _loginService.LogoutAsync();
        }

        /// <summary>
        /// Opens the sign-in page of the stored node, or of the first node for the current language.
        /// </summary>
        public async Task ShowLoginWindowAsync()
        {
            var serverNodes = await _loginService.GetServerAddress();
            var nodeName = CommonAppConfig.CloudUserInfo?.NodeName;
            var serverNode = string.IsNullOrEmpty(nodeName)
                ? null
                : AbsCloudService.ResolveCurrentServerNode(serverNodes, nodeName, CommonAppConfig.AppCurrentLanguage);
            var isChinese = CommonAppConfig.AppCurrentLanguage == LanguageType.ZH || CommonAppConfig.AppCurrentLanguage == LanguageType.TW;
            serverNode ??= (isChinese ? serverNodes.CalranoConfig?.ZhAddress : serverNodes.CalranoConfig?.EnAddress)?.FirstOrDefault();
            if (serverNode == null)
            {
                NLogHelper.LogWarn(LogModuleType.Cloud, "ShowLoginWindowAsync: no server node");
                return;
            }
            _loginService.GotoBrowserLoginPage(serverNode);
        }

        public Task<bool> LoginByKeyAndTokenAsync(string key, string token)
        {
            return _loginService.LoginByKeyAndTokenAsync(key, token);
        }

        /// <summary>
        /// Reads the account's AI watermark switch and position into the app config.
        /// </summary>
        public async Task RefreshWatermarkConfigAsync()
        {
            if (!IsLoggedIn()) return;
            var watermark = await _pointsService.GetWatermarkEnabledAsync();
            if (watermark == null) return;
            CommonAppConfig.AiWatermarkEnabled = watermark.IsWatermarkEnabled;
            CommonAppConfig.AiWatermarkPosition = watermark.WatermarkPosition;
        }

        public async Task RefreshTokenAndUserInfoIfNeededAsync()
        {
            if (!IsLoggedIn()) return;
            if (await _loginService.RefreshTokenIfNeededAsync())
            {
                await _loginService.RefreshUserInfoAsync();
            }
        }
    }
}
