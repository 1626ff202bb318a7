using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.ScreenConfig
{
    /// <summary>
    /// 屏体配置仓库接口
    /// </summary>
    public interface IScreenControlRepository
    {
        /// <summary>
        /// 设置映射状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="onResult"></param>
        void SetMappingStatus(MappingInfo state, Action<ResultData<object>> onResult);

        /// <summary>
        /// 获取物理连接状态
        /// </summary>
        /// <param name="onResult"></param>
        void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult);

        /// <summary>
        /// 获取屏体配置信息
        /// </summary>
        /// <param name="onResult"></param>
        void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult);

        /// <summary>
        /// 设置屏体配置信息
        /// </summary>
        /// <param name="screenConfgInfo"></param>
        /// <param name="onResult"></param>
        void SetScreenConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<OverLoadInfo>> onResult);

        /// <summary>
        /// 获取一联第一只接收卡数据
        /// </summary>
        /// <param name="onResult"></param>
        void GetFirstLinkScanBoardCardInfo(Action<ResultData<ScanBoardSize>> onResult);

        /// <summary>
        /// 设置屏体备份数据
        /// </summary>
        void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<object>> onResult);

        /// <summary>
        /// 设置物理连接信息并映射
        /// </summary>
        /// <param name="screenConfgInfo"></param>
        /// <param name="onResult"></param>
        void SetPortConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<object>> onResult);
        /// <summary>
        /// 上传文件接口
        /// </summary>
        /// <param name="localPath"></param>
        /// <param name="romatePath"></param>
        /// <param name="onResult"></param>
        /// <param name="httpProgressCallback"></param>
        void UploadFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null);

        /// <summary>
        /// 设置T1板通讯数据
        /// </summary>
        /// <param name="configInfo"></param>
        /// <param name="onResult"></param>
        void SetConfigFileInfo(ScanBoardConfig configInfo, Action<ResultData<object>> onResult);

        /// <summary>
        /// 是否适应最新屏体分辨率,对比TVOC最佳适配的分辨率和自身分辨，用于弹确认框
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="screenConfgInfo"></param>
        /// <param name="onResult"></param>
        void CheckResolutionStatus(int width, int height, ScreenConfigInfo screenConfgInfo, Action<ResultData<ResolutionCheckStatus>> onResult);
        /// <summary>
        /// 客户端屏体配置完成
        /// </summary>
        void ReportScreenConfigFinished();

        /// <summary>
        /// 设置实际屏体分辨率
        /// </summary>
        /// <returns></returns>
        void SetRealScreenResolution(int width, int height, Action<ResultData<object>> onResult);

        /// <summary>
        /// 获取实际屏体分辨率
        /// </summary>
        /// <returns></returns>
        void GetRealScreenResolution(Action<ResultData<ScreenSize>> onResult);
        /// <summary>
        /// 指定接收卡配置备份
        /// </summary>
        /// <param name="onResult"></param>
        void BackupFirstReceiveCardInfo(Action<ResultData<ReceiveCardBackupFileBean>> onResult);
        /// <summary>
        /// 指定接收卡配置恢复
        /// </summary>
        /// <param name="onResult"></param>
        void RestoreReceiveCardConfig(ReceiveCardConfigRequest configRequest, Action<ResultData<object>> onResult);
        /// <summary>
        /// 获取接收卡配置恢复进度
        /// </summary>
        /// <param name="onResult"></param>
        void GetRecoverProgress(Action<ResultData<ReceiveCardRecoverProgressResponse>> onResult);
    }
}
