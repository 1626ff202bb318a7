/*
 * Stands in for the device self-check service with fixed answers, so self-check screens can run
 * without a device. Downloads echo the local path, the test report points to a fixed PDF path, and
 * status, start and stop return canned successes.
 */
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.SelfCheck.Model;
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Core.Device.SelfCheck
{
    public class DemoSelfCheckRepository : BaseRepository, ISelfCheckRepository
    {
        public DemoSelfCheckRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public void DownloadSelfCheckResult(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? httpProgressCallback = null)
        {
            // No file is fetched, and the caller gets back the path it passed in.
            ToUiThread(onResult!, ResultData<GatewayFilePath>.Success(new GatewayFilePath { Path = localPath }));
        }

        private void defaultHttpProgressCallback(long totalBytes, long bytesTransferred)
        {
        }

        public void DownloadTestResultCore(Action<ResultData<PdfResult>> onResult)
        {
            // Unlike the download, this result goes straight to onResult on the calling thread
            // rather than through ToUiThread, and a null callback is skipped.
            if (onResult != null)
            {
                onResult(ResultData<PdfResult>.Success(new PdfResult { PdfPath = "/sdcard/selfcheck/test.pdf" }));
            }
        }

        public ResultData<TestInfoResult> GetTestStatusCore()
        {
            // Completed equals total at 10, so progress always reads as finished, and there are no
            // module entries.
            return ResultData<TestInfoResult>.Success(new TestInfoResult
            {
                CheckTime = "2023-05-05 12:00:00",
                CompletedCheckNum = 10,
                ModuleResultList = new List<ModuleResult>(),
                State = 0,
                TotalCheckNum = 10
            });
        }

        public ResultData<TestStarOrStoptResult> StartTestCore()
        {
            return ResultData<TestStarOrStoptResult>.Success(new TestStarOrStoptResult
            {
                Code = 0,
                Des = "成功",
                Msg = "成功"
            });
        }

        public ResultData<TestStarOrStoptResult> StopTestCore()
        {
            return ResultData<TestStarOrStoptResult>.Success(new TestStarOrStoptResult
            {
                Code = 0,
                Des = "停止成功",
                Msg = "停止成功"
            });
        }
    }
}
