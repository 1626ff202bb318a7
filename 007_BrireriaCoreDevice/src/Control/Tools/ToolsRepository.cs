/*
 * Maps each debug-tool operation onto a GET or POST under /terminal/core/v1/tools through two
 * private helpers around the GatewayProtocol singleton. Reads and writes of one setting share a
 * path (adb, serial485). Play-service and software actions each have their own sub-path. Results
 * reach onResult unchanged, and a null onResult is tolerated.
 */
using System;
using Brireria.Core.Device.Control.Tools.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Tools;

/// <summary>
/// 调试工具，经网关读写；结果原样交给回调
/// </summary>
public class ToolsRepository : BaseRepository, IToolsRepository
{
    private const string Tools = "/terminal/core/v1/tools";

    public ToolsRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// No query parameters are passed, unlike the time repository's helper, so every read here is a
    /// plain GET.
    /// </summary>
    private void Get<T>(string path, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path);

    private void Post<T>(string path, object data, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

    public void GetADBStateInfo(Action<ResultData<ADBModel>> onResult) => Get(Tools + "/adb", onResult);

    public void SetADBStateInfo(ADBModel adbModel, Action<ResultData<object>> onResult) => Post(Tools + "/adb", adbModel, onResult);

    public void GetSerial485StateInfo(Action<ResultData<Serial485Model>> onResult) => Get(Tools + "/serial485", onResult);

    public void SetSerial485StateInfo(Serial485Model serial485Model, Action<ResultData<object>> onResult) => Post(Tools + "/serial485", serial485Model, onResult);

    /// <summary>
    /// Status is read from /play/service, while start and stop post to their own child paths.
    /// </summary>
    public void GetPlayServiceStateInfo(Action<ResultData<PlayServiceListModel>> onResult) => Get(Tools + "/play/service", onResult);

    public void StartPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult) => Post(Tools + "/play/service/start", playService, onResult);

    public void StopPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult) => Post(Tools + "/play/service/stop", playService, onResult);

    /// <summary>
    /// Installed and running lists share the InstalledAppInfoList shape.
    /// </summary>
    public void GetInstalledSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult) => Get(Tools + "/software/installed", onResult);

    public void GetRunningSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult) => Get(Tools + "/software/running", onResult);

    public void RunSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult) => Post(Tools + "/software/run", request, onResult);

    public void StopSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult) => Post(Tools + "/software/stop", request, onResult);

    /// <summary>
    /// Uninstall is a POST with the same request shape as run and stop.
    /// </summary>
    public void UninstallSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult) => Post(Tools + "/software/uninstall", request, onResult);
}
