using brireria.Core.Device.Model.Protocol;

namespace Brireria.Core.Device.Models.Publish
{
    /// <summary>
    /// 发布过程的进度与结果通知
    /// </summary>
    public interface PublishListener
    {
        void OnProgress(double progress);

        void OnResult(ResultData<string> result);
    }
}
