using brireria.Core.Device.Model.Protocol;
using Brireria.Core.TaskCenter;

namespace brireria.Core.Device.Control.Publish
{
    /// <summary>
    /// 任务进度回调（状态 + 百分比）
    /// </summary>
    public delegate void ProgressCallback(CustomTaskStatus status, double progress);

    /// <summary>
    /// 任务结束回调（code 0 成功）
    /// </summary>
    public delegate void RequestCallback(ResultData<string> result);
}
