/*
 * Sends reboot commands and reads or writes the reboot policy of a real device through the shared
 * GatewayProtocol instance. Every method logs a request line with the serial number and alias,
 * issues one asynchronous call, and in its completion logs the result before handing it to the
 * optional onResult callback. The two Reboot overloads, EmergencyReboot and SetRebootSolution all
 * post a RebootData to the same execute/reboot path; only GetRebootSolution reads, from the
 * reboot/policy path.
 */
using Brireria.Base.Log;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;

namespace brireria.Core.Device.Control.Reboot
{
    /// <summary>
    /// Each instance is bound to the DeviceModel passed to the constructor, and every request uses
    /// that model to reach the device.
    /// </summary>
    public class RebootRepository : BaseRepository, IRebootRepository
    {
        public RebootRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }
        /// <summary>
        /// 重启(立即重启，重启原因：User Restart)
        /// </summary>
        /// <param name="onResult"></param>
        public void Reboot(Action<ResultData<object>> onResult)
        {
            // A fresh RebootData carries the defaults: type REBOOT, immediate execution, reason
            // User Restart and no conditions.
            RebootData rebootData = new RebootData();

            NLogHelper.LogInfo(
                $"RebootRepository.Reboot request, sn={DeviceModel?.Sn}, alias={DeviceModel?.AliasName}, reason={rebootData.Reason}, executionType={rebootData.ExecutionType}",
                nameof(Reboot));

            // The lambda runs when the gateway call completes; its null-conditional reads let a
            // null result still be logged and then passed on as null.
            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                NLogHelper.LogInfo(
                    $"RebootRepository.Reboot response, sn={DeviceModel?.Sn}, success={result?.IsSuccess}, code={result?.Code}, message={result?.Message}",
                    nameof(Reboot));
                // onResult may be null, in which case the result is only logged.
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/execute/reboot", data: rebootData);
        }

        /// <summary>
        /// 紧急重启
        /// </summary>
        /// <param name="onResult"></param>
        public void EmergencyReboot(Action<ResultData<object>> onResult)
        {
            // Uses the same defaults as an immediate reboot, differing only in the reason
            // Emergency Restart.
            RebootData rebootData = new RebootData() { Reason = "Emergency Restart" };

            NLogHelper.LogInfo(
                $"RebootRepository.EmergencyReboot request, sn={DeviceModel?.Sn}, alias={DeviceModel?.AliasName}, reason={rebootData.Reason}, executionType={rebootData.ExecutionType}",
                nameof(EmergencyReboot));

            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                NLogHelper.LogInfo(
                    $"RebootRepository.EmergencyReboot response, sn={DeviceModel?.Sn}, success={result?.IsSuccess}, code={result?.Code}, message={result?.Message}",
                    nameof(EmergencyReboot));
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/execute/reboot", data: rebootData);
        }

        /// <summary>
        /// 获取重启配置方案
        /// </summary>
        /// <param name="onResult"></param>
        public void GetRebootSolution(Action<ResultData<RebootData>> onResult)
        {
            NLogHelper.LogInfo(
                $"RebootRepository.GetRebootSolution request, sn={DeviceModel?.Sn}, alias={DeviceModel?.AliasName}",
                nameof(GetRebootSolution));

            // The response is typed as RebootData, and its Data is serialized into the log line.
            GatewayProtocol.Instance.GetAsync<RebootData>(result =>
            {
                NLogHelper.LogInfo(
                    $"RebootRepository.GetRebootSolution response, sn={DeviceModel?.Sn}, success={result?.IsSuccess}, code={result?.Code}, message={result?.Message}, data={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(result?.Data)}",
                    nameof(GetRebootSolution));
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/reboot/policy");
        }

        /// <summary>
        /// 设置重启配置方案
        /// </summary>
        /// <param name="rebootData"></param>
        /// <param name="onResult"></param>
        public void SetRebootSolution(RebootData rebootData, Action<ResultData<RebootData>> onResult)
        {
            // The whole payload is serialized into the log line, so conditions and cron lists
            // appear in full.
            NLogHelper.LogInfo(
                $"RebootRepository.SetRebootSolution request, sn={DeviceModel?.Sn}, alias={DeviceModel?.AliasName}, payload={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(rebootData)}",
                nameof(SetRebootSolution));

            // Uses the same path as the Reboot overloads, but expects a RebootData back instead of
            // a plain object.
            GatewayProtocol.Instance.PostAsync<RebootData>(result =>
            {
                NLogHelper.LogInfo(
                    $"RebootRepository.SetRebootSolution response, sn={DeviceModel?.Sn}, success={result?.IsSuccess}, code={result?.Code}, message={result?.Message}, data={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(result?.Data)}",
                    nameof(SetRebootSolution));
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/execute/reboot", data: rebootData);
        }

        /// <summary>
        /// 重启(重启原因：可自定义)
        /// </summary>
        /// <param name="rebootData"></param>
        /// <param name="onResult"></param>
        public void Reboot(RebootData rebootData, Action<ResultData<object>> onResult)
        {
            NLogHelper.LogInfo(
                $"RebootRepository.Reboot(with data) request, sn={DeviceModel?.Sn}, alias={DeviceModel?.AliasName}, payload={Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(rebootData)}",
                nameof(Reboot));

            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                NLogHelper.LogInfo(
                    $"RebootRepository.Reboot(with data) response, sn={DeviceModel?.Sn}, success={result?.IsSuccess}, code={result?.Code}, message={result?.Message}",
                    nameof(Reboot));
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/execute/reboot", data: rebootData);
        }
    }
}
