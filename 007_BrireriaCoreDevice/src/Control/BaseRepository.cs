/*
 * Wraps gateway calls for the one DeviceModel given to each repository. ToUiThread passes a result
 * to a callback through the UI dispatcher helper. RetryTransferFile wraps the callback-based
 * UploadAsync in a retry policy, turns byte counts into progress increments, and reports the final
 * outcome through transferFileResult. GetFirmwareVersionInfoAsync returns the gateway task for the
 * version endpoint.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Polly;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;

namespace brireria.Core.Device.Control
{
    public class BaseRepository
    {
        protected readonly DeviceModel DeviceModel;
        public BaseRepository(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        protected static void ToUiThread<T>(Action<ResultData<T>> onResult, ResultData<T> data)
        {
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                onResult(data);
            }, false, DispatcherPriority.Normal);
        }

        /// <summary>
        /// The policy retries on any thrown exception, and on a failed result only while publishCt
        /// is not cancelled. It retries up to three times with a fixed 15-second wait, so one
        /// upload makes at most four attempts. The method returns without waiting for the upload,
        /// and the caller gets the outcome only through transferFileResult.
        /// </summary>
        protected void RetryTransferFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> transferFileResult, Action<long> calculateProgress, CancellationToken publishCt)
        {
            // Highest byte count seen so far, shared by all attempts, so calculateProgress gets
            // only increments. Reports of 100 then 250 give 100 then 150. If a retry restarts
            // counting at zero, nothing is reported until its count passes 250.
            long transferredTemp = 0;
            Policy
                .Handle<Exception>()
                .OrResult<ResultData<GatewayFilePath>>(r => !r.IsSuccess && !publishCt.IsCancellationRequested)
                .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(15), (outcome, delay, retryCount, context) =>
                {
                    NLogHelper.LogInfo(LogModuleType.OTA, $"{DeviceModel.Sn} 第 {retryCount} 次重试，间隔 {delay.TotalSeconds}秒，错误：{outcome.Exception?.Message ?? outcome.Result?.Message}");
                })
                .ExecuteAsync(async () =>
                {
                    // Each attempt gets a new completion source, so the policy can await the
                    // upload callback and check its result to decide whether to retry.
                    TaskCompletionSource<ResultData<GatewayFilePath>> tcs = new TaskCompletionSource<ResultData<GatewayFilePath>>();
                    GatewayProtocol.Instance.UploadAsync((ResultData<GatewayFilePath> result) =>
                    {
                        tcs.SetResult(result);
                    },
                        DeviceModel,
                        "/terminal/tools/v1/file/uploadUseBinary",
                        localPath,
                        romatePath,
                        (long transerfered, long total) =>
                        {
                            if (transferredTemp < transerfered)
                            {
                                calculateProgress(transerfered - transferredTemp);
                                transferredTemp = transerfered;
                            }
                        },
                        null,
                        publishCt
                    );
                    return await tcs.Task;
                })
                .ContinueWith(t =>
                {
                    // A last attempt that still threw is reported as a failed result, so the
                    // callback always runs.
                    transferFileResult(t.IsFaulted ? ResultData<GatewayFilePath>.Error(-1, t.Exception?.GetBaseException().Message) : t.Result);
                });
        }

        public Task<ResultData<FirmwareVersionInfo>> GetFirmwareVersionInfoAsync()
        {
            return GatewayProtocol.Instance.GetTask<FirmwareVersionInfo>(DeviceModel, "/terminal/core/v1/version");
        }
    }
}
