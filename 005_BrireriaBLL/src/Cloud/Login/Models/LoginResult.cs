namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// 是否登录成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 用户信息（登录成功时返回）
        /// </summary>
        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// 错误信息（登录失败时返回）
        /// </summary>
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// 错误码（登录失败时返回）
        /// </summary>
        public string ErrorCode { get; set; }
        
        /// <summary>
        /// 创建成功的结果
        /// </summary>
        /// <param name="userInfo">用户信息</param>
        /// <returns>成功结果</returns>
        public static LoginResult Success(UserInfo userInfo)
        {
            // Error fields stay null on success; callers should test IsSuccess rather than
            // ErrorMessage.
            return new LoginResult
            {
                IsSuccess = true,
                UserInfo = userInfo
            };
        }

        /// <summary>
        /// 创建失败的结果
        /// </summary>
        /// <param name="errorMessage">错误信息</param>
        /// <param name="errorCode">错误码</param>
        /// <returns>失败结果</returns>
        public static LoginResult Fail(string errorMessage, string errorCode = null)
        {
            // UserInfo stays null on failure, and ErrorCode is null unless the caller passes one.
            return new LoginResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                ErrorCode = errorCode
            };
        }
    }
}
