namespace Brireria.Base.Utils.Helper.Office
{
    /// <summary>
    /// Zero is the only success value; every other value is a failure reason, and anything
    /// unclassified uses OtherError.
    /// </summary>
    public enum OfficeHelperResultCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 文件被占用
        /// </summary>
        FileOccupied = 1,
        /// <summary>
        /// 创建目录失败
        /// </summary>
        CreateOutputPathFailed = 2,
        /// <summary>
        /// 请求参数类型不一致
        /// </summary>
        InconsistentRequestParameterTypes = 3,
        /// <summary>
        /// 离线包情况下未安装Microsoft Office和WPS
        /// </summary>
        OfflineAndWpsNotInstalled = 4,
        /// <summary>
        /// 其他错误
        /// </summary>
        OtherError = 5,
        /// <summary>
        /// 失败（转换参数缺失）
        /// </summary>
        Faild = 6,
    }
}
