namespace Brireria.Core.Device.Model.Auth
{
    /// <summary>
    /// 网关自动登录信息
    /// </summary>
    public class AutoLoginInfo
    {
        /// <summary>
        /// 是否开启登录
        /// </summary>
        public bool IsAutoLogin { get; set; }

        /// <summary>
        /// 自动登录的密码
        /// </summary>
        public string DefaultPwd { get; set; }
    }
}
