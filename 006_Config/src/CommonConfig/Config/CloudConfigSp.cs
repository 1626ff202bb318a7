using Brireria.Base.Utils.Helper;
using Config.Models;
using Newtonsoft.Json;

namespace Brireria.Core.CommonConfig.Config
{
    /// <summary>
    /// 云盘账号信息（含 token 与节点），存于 SpConfig/CloudConfig.json，下次启动时恢复登录状态。
    /// SaveUserInfo is on disk when it returns.
    /// </summary>
    public class CloudConfigSp : SharePreference
    {
        private const string UserInfoKey = "UserInfo";

        private static readonly Lazy<CloudConfigSp> _instance = new(() => new CloudConfigSp());

        private CloudConfigSp() : base("CloudConfig.json")
        {
        }

        public static CloudConfigSp GetInstance() => _instance.Value;

        /// <summary>
        /// A user never saved, or saved as null, reads as an empty CloudUserInfo, which counts as
        /// not signed in.
        /// </summary>
        public CloudUserInfo GetUserInfo()
        {
            var json = GetValue(UserInfoKey);
            return (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CloudUserInfo>(json)) ?? new CloudUserInfo();
        }

        public void SaveUserInfo(CloudUserInfo? userInfo) => SetValueSync(UserInfoKey, JsonConvert.SerializeObject(userInfo));
    }
}
