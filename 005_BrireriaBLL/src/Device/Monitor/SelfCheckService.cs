/*
 * Keeps one process-wide self-check session for a single device. Either SetDeviceModel overload
 * stores the device and builds its repository set, and keeps only the self-check repository from
 * it. The start, status, report and download methods then forward to that repository. Before a
 * device is set, those calls do nothing, and the ones that return a value give null.
 */
using System;
using Brireria.Base.Network.Http.Interface;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.SelfCheck;
using Brireria.Core.Device.SelfCheck.Model;

namespace Brireria.Bll.Device.Monitor
{
    /// <summary>
    /// 设备端 - 自检服务
    /// </summary>
    public class SelfCheckService
    {
        // 设备自检接口
        private ISelfCheckRepository _selfCheckRepository;

        /// <summary>
        /// 设备模型
        /// </summary>
        public DeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// 单例
        /// </summary>
        public static SelfCheckService Instance => _instance;

        /// <summary>
        /// Private so the static field holds the only instance; DeviceModel starts as an empty
        /// model rather than null, while the repository stays null until a device is set.
        /// </summary>
        private SelfCheckService()
        {
            DeviceModel = new DeviceModel();
        }

        /// <summary>
        /// 设置设备模型
        /// </summary>
        /// <param name="treeItemModel"></param>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // Only device nodes change state; any other tree item, or null, leaves the current
            // model and repository unchanged.
            if (treeItemModel is TreeDeviceItemModel deviceItem)
            {
                DeviceModel = deviceItem.DeviceModel;
                var deviceControlRepositories = new brireria.Core.Device.DeviceControlRepositories(DeviceModel);
                _selfCheckRepository = deviceControlRepositories.SelfCheckRepository;
            }
        }

        /// <summary>
        /// 设置设备模型
        /// </summary>
        /// <param name="deviceModel"></param>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            // A new repository set is built on every call, so choosing another device replaces the
            // previous repository.
            var deviceControlRepositories = new brireria.Core.Device.DeviceControlRepositories(deviceModel);
            _selfCheckRepository = deviceControlRepositories.SelfCheckRepository;
        }

        /// <summary>
        /// 开始设备检测
        /// </summary>
        public ResultData<TestStarOrStoptResult>? StartTestCore()
        {
            // The null-conditional yields null instead of throwing when no device has been set
            // yet.
            return _selfCheckRepository?.StartTestCore();
        }

        /// <summary>
        /// 获取设备检测状态
        /// </summary>
        public ResultData<TestInfoResult>? GetTestStatusCore()
        {
            return _selfCheckRepository?.GetTestStatusCore();
        }

        /// <summary>
        /// 获取检测报告
        /// </summary>
        public void GetCheckInfoCore(Action<ResultData<PdfResult>> onResult)
        {
            // The report arrives through the callback; with no device set, the callback is never
            // invoked.
            _selfCheckRepository?.DownloadTestResultCore(onResult);
        }

        /// <summary>
        /// 下载自检报告
        /// </summary>
        /// <param name="localPath">本地路径</param>
        /// <param name="romatePath">远程路径</param>
        /// <param name="onResult"></param>
        /// <param name="httpProgressCallback">进度回调</param>
        public void DownloadReport(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? httpProgressCallback = null)
        {
            _selfCheckRepository?.DownloadSelfCheckResult(localPath, romatePath, onResult, httpProgressCallback);
        }

        private static readonly SelfCheckService _instance = new SelfCheckService();
    }
}
