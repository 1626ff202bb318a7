/*
 * Defines three login states, valued 0, 1 and 2 in order.
 */
namespace Main
{
    /// <summary>
    /// 登录状态枚举
    /// </summary>
    public enum LoginStatusEnum
    {
        NotLogin = 0,

        Logining = 1,

        Logined = 2,
    }
}
