/*
 * Sends an OTA upgrade request by one of two routes and reduces the reply to a ResultData.
 * PostGatewayEmergencySend goes through the gateway, and PostMultipartParamSend goes straight to
 * the terminal over HTTPS. Both treat a body code of 0 or OtaUpgradingCode as success and return
 * any other body code as the error code. Results arrive through onResult; on the direct route it
 * is invoked on a thread-pool thread after the method has already returned.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using brireria.Core.Device.Protocol;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    internal static class OtaUpgradeRequestHelper
    {
        /// <summary>
        /// Accepted as success alongside 0, so a reply carrying this code is not reported as a
        /// failure.
        /// </summary>
        private const int OtaUpgradingCode = 1021;

        /// <summary>
        /// 调用网关下发 OTA 升级的API
        /// </summary>
        public static void PostGatewayEmergencySend(DeviceModel deviceModel, SendOtaUpgradeRequest request,
            Action<ResultData<SendOtaUpgradeResult>> onResult)
        {
            // Fixed gateway path; the reply passes through NormalizeSendResult before it reaches
            // onResult.
            const string resourcePath = "/terminal/emergency/v1/upgrade/ota";
            GatewayProtocol.Instance.PostAsync<SendOtaUpgradeResult>(res =>
            {
                onResult?.Invoke(NormalizeSendResult(res));
            }, deviceModel, resourcePath, null, request);
        }

        /// <summary>
        /// 调用终端发送我要升级的API
        /// </summary>
        public static void PostMultipartParamSend(DeviceModel deviceModel, string resourcePath, SendOtaUpgradeRequest request,
            Action<ResultData<SendOtaUpgradeResult>> onResult)
        {
            int port = deviceModel.TerminalEntrancePortHttps;
            string url = $"https://{deviceModel.IpAddress}:{port}{resourcePath}";
            // Serialized on the caller's thread before the background task starts, so later
            // changes to request do not affect what is sent.
            string paramJson = iJsonConvert.SerializeObject(request, Formatting.Indented);

            // Fire-and-forget: the method returns at once, and every outcome, including
            // exceptions, is delivered through onResult.
            _ = Task.Run(async () =>
            {
                try
                {
                    using var handler = new HttpClientHandler
                    {
                        ServerCertificateCustomValidationCallback = (_, _, _, _) => true
                    };
                    // When the 15 s timeout is exceeded, the request throws, and the catch block
                    // reports it as error -1.
                    using var httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
                    // TryAddWithoutValidation sends the token verbatim; a null token becomes an
                    // empty header value.
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", deviceModel.Token ?? string.Empty);

                    using var form = new MultipartFormDataContent();
                    // The whole request travels as a single form field named param.
                    form.Add(new StringContent(paramJson, Encoding.UTF8), "param");

                    using var response = await httpClient.PostAsync(url, form).ConfigureAwait(false);
                    string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    NLogHelper.LogInfo(LogModuleType.AppCore, $"{deviceModel.Sn} PostMultipartParamSend {url} res:{responseText}");

                    // On a non-2xx status, the HTTP status number becomes the error code (for
                    // example 404), and the raw body becomes the message.
                    if (!response.IsSuccessStatusCode)
                    {
                        onResult?.Invoke(ResultData<SendOtaUpgradeResult>.Error((int)response.StatusCode, responseText));
                        return;
                    }

                    var gatewayBody = iJsonConvert.DeserializeObject<SendOtaUpgradeResult>(responseText);
                    // A body that deserializes to null becomes error -1, with the raw text as the
                    // message.
                    if (gatewayBody == null)
                    {
                        onResult?.Invoke(ResultData<SendOtaUpgradeResult>.Error(-1, responseText));
                        return;
                    }

                    if (gatewayBody.Code == 0 || gatewayBody.Code == OtaUpgradingCode)
                    {
                        onResult?.Invoke(ResultData<SendOtaUpgradeResult>.Success(gatewayBody));
                        return;
                    }

                    onResult?.Invoke(ResultData<SendOtaUpgradeResult>.Error(gatewayBody.Code, responseText));
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.AppCore, $"{deviceModel.Sn} PostMultipartParamSend 异常: {ex.Message}", ex);
                    onResult?.Invoke(ResultData<SendOtaUpgradeResult>.Error(-1, ex.Message));
                }
            });
        }

        /// <summary>
        /// Transport failures pass through unchanged. A successful call with no body is treated as
        /// accepted, using a new body with Code 0. A body code other than 0 or OtaUpgradingCode
        /// becomes an error carrying that code plus the original message and data.
        /// </summary>
        private static ResultData<SendOtaUpgradeResult> NormalizeSendResult(ResultData<SendOtaUpgradeResult> res)
        {
            if (!res.IsSuccess)
                return res;

            if (res.Data == null || res.Data.Code == 0 || res.Data.Code == OtaUpgradingCode)
            {
                var body = res.Data ?? new SendOtaUpgradeResult { Code = 0 };
                return ResultData<SendOtaUpgradeResult>.Success(body);
            }

            return ResultData<SendOtaUpgradeResult>.Error(res.Data.Code, res.OriginalMessage, res.OriginalData);
        }
    }
}
