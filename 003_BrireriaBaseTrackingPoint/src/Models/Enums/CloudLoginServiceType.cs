namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 云端服务登录/登出操作类型
    /// </summary>
    public enum CloudLoginServiceType
    {
        /// <summary>
        /// 云平台登录成功
        /// </summary>
        CloudLoginSuccess,
        
        /// <summary>
        /// ai创作退登
        /// </summary>
        AiCreation,

        /// <summary>
        /// ai剪辑退登
        /// </summary>
        AiEditing,
    }
}
