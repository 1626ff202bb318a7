using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.SelfCheck.Model;
using System;

namespace Brireria.Core.Device.SelfCheck;

/// <summary>
/// Start, stop and status return results synchronously, while the report calls deliver through
/// callbacks.
/// </summary>
public interface ISelfCheckRepository
{
    /// <summary>
    /// 开启设备自检模式
    /// </summary>
    /// <returns>TestStarOrStoptResult</returns>
    ResultData<TestStarOrStoptResult> StartTestCore();

    /// <summary>
    /// 结束设备自检模式
    /// </summary>
    /// <returns>TestStarOrStoptResult</returns>
    ResultData<TestStarOrStoptResult> StopTestCore();

    /// <summary>
    /// 获取设备当前测试状态信息
    /// </summary>
    /// <returns>TestInfoResult 1-检测中；2-检测结束</returns>
    ResultData<TestInfoResult> GetTestStatusCore();

    /// <summary>
    /// 上传自检结果
    /// </summary>
    /// <returns></returns>
    void DownloadTestResultCore(Action<ResultData<PdfResult>> onResult);

    /// <summary>
    /// 下载自检报告
    /// </summary>
    /// <returns></returns>
    void DownloadSelfCheckResult(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? httpProgressCallback = null);
}
