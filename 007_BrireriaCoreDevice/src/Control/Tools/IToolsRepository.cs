/*
 * Debug-tool access in which every member is a void call reporting through onResult. Readers carry
 * a typed payload. Setters and actions (starting or stopping the play service; running, stopping
 * or uninstalling software) get ResultData<object> with an untyped payload.
 */
using System;
using Brireria.Core.Device.Control.Tools.Model;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Core.Device.Control.Tools;

/// <summary>
/// 调试工具：ADB、485 串口、播放服务、已安装/运行中的应用
/// </summary>
public interface IToolsRepository
{
    void GetADBStateInfo(Action<ResultData<ADBModel>> onResult);

    void SetADBStateInfo(ADBModel adbModel, Action<ResultData<object>> onResult);

    void GetSerial485StateInfo(Action<ResultData<Serial485Model>> onResult);

    void SetSerial485StateInfo(Serial485Model serial485Model, Action<ResultData<object>> onResult);

    void GetPlayServiceStateInfo(Action<ResultData<PlayServiceListModel>> onResult);

    void StartPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult);

    void StopPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult);

    void GetInstalledSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult);

    void GetRunningSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult);

    /// <summary>
    /// Run, stop and uninstall share RunSoftwareRequest, so one request object can drive all three.
    /// </summary>
    void RunSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult);

    void StopSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult);

    void UninstallSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult);
}
