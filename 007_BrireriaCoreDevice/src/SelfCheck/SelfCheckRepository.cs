/*
 * Talks to a device's self-check service through GatewayProtocol.Instance to start and stop a
 * check, poll its progress, and fetch the result and the report file. Status, start and stop block
 * and return the gateway's ResultData directly. The two downloads answer through callbacks that
 * are invoked with a null check.
 */
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Request;
using Brireria.Core.Device.SelfCheck.Model;
using Brireria.Base.Utils.Helper;
using Config;
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Core.Device.SelfCheck
{
    public class SelfCheckRepository : BaseRepository, ISelfCheckRepository
    {
        public SelfCheckRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public void DownloadSelfCheckResult(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? httpProgressCallback = null)
        {
            // A null progress callback is replaced by an empty one, so the gateway always receives
            // a handler.
            GatewayProtocol.Instance.DownloadAsync((result) =>
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/tools/v1/file/download", localPath, romatePath, httpProgressCallback ?? defaultHttpProgressCallback);
        }

        private void defaultHttpProgressCallback(long totalBytes, long bytesTransferred)
        {
        }

        public void DownloadTestResultCore(Action<ResultData<PdfResult>> onResult)
        {
            GatewayProtocol.Instance.GetAsync<PdfResult>((result) =>
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/selfcheck/result");
        }

        public ResultData<TestInfoResult> GetTestStatusCore()
        {
            // This value 2 matches the first argument given to CheckParams and StopRequest below.
            Dictionary<string, string> param = new Dictionary<string, string> { { "source", "2" } };
            return GatewayProtocol.Instance.Get<TestInfoResult>(DeviceModel, "/terminal/core/v1/selfcheck/process/screen", param);
        }

        public ResultData<TestStarOrStoptResult> StartTestCore()
        {
            // The app's current language is converted to a self-check language code and sent with
            // the start request.
            int localLanguage = LanguageHelper.GetSelfCheckLanguageCode(CommonAppConfig.AppCurrentLanguage);

            CheckParams infoRequest = new CheckParams(2, localLanguage);
            // The query argument is null, and the request object travels as the body.
            return GatewayProtocol.Instance.Post<TestStarOrStoptResult>(DeviceModel, "/terminal/core/v1/selfcheck/start", null, infoRequest);
        }

        public ResultData<TestStarOrStoptResult> StopTestCore()
        {
            StopRequest infoRequest = new StopRequest(2);
            return GatewayProtocol.Instance.Post<TestStarOrStoptResult>(DeviceModel, "/terminal/core/v1/selfcheck/stop", null, infoRequest);
        }
    }
}
