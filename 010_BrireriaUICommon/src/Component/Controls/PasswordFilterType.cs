namespace Brireria.UI.Common.Component.Controls
{
    /// <summary>
    /// PasswordBoxHelper 的字符过滤方式（FilterType 附加属性的取值）
    /// </summary>
    public enum PasswordFilterType
    {
        /// <summary>不过滤</summary>
        None = 0,
        /// <summary>登录密码允许的字符</summary>
        UserPasswordFilter = 1,
        /// <summary>新密码允许的字符</summary>
        NewUserPasswordFilter = 2
    }
}
