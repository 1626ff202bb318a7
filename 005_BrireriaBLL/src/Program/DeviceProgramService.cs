/*
 * Wraps one device's program repository behind a shared singleton. SetDeviceModel stores the
 * device and builds its repositories, and every later call goes through that stored repository, so
 * SetDeviceModel has to run first. List results pass through a thumbnail step that turns relative
 * image paths into device image URLs before the caller's callback runs. Because the instance is
 * shared, setting a new device redirects all later calls, including calls made by other users of
 * Instance.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Program;
using Brireria.Core.Device.Program.Model;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.Program;

public class DeviceProgramService :NormalSingleton<DeviceProgramService>
{



    /// <summary>
    /// Set only by SetDeviceModel. While it is null, the list and play-state calls report error
    /// code -1 and the delete calls do nothing.
    /// </summary>
    private IDeviceProgramRepository? _deviceProgram;
    

    /// <summary>
    /// Kept next to the repository so thumbnail paths are resolved against the same device, and so
    /// logs can show its serial number.
    /// </summary>
    private brireria.Core.Device.Model.Device.DeviceModel? _deviceModel;

    public void SetDeviceModel(Brireria.Bll.Model.Device.TreeItemModel treeItemModel)
    {
        // Other tree item kinds leave the current device and repository unchanged.
        if (treeItemModel is Brireria.Bll.Model.Device.TreeDeviceItemModel deviceItemModel)
        {
            NLogHelper.LogInfo($"ProgramDownloadService 设置设备：{deviceItemModel.Name}");
            _deviceModel = deviceItemModel.DeviceModel;
            // A fresh repository set is built on every call, and only its program repository is
            // kept.
            var repositories = new DeviceControlRepositories(_deviceModel);
            _deviceProgram = repositories.DeviceProgramRepository;
        }
    }
    

    public void SetDeviceModel(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
    {
        NLogHelper.LogInfo($"ProgramDownloadService 设置设备：{deviceModel?.Sn}");
        _deviceModel = deviceModel;
        var repositories = new DeviceControlRepositories(_deviceModel);
        _deviceProgram = repositories.DeviceProgramRepository;
    }

    /// <summary>
    /// 获取设备节目列表信息
    /// </summary>
    /// <param name="onResult"></param>
    /// <param name="paramInfo"></param>
    public void GetDeviceProgramList(Action<ResultData<Brireria.Core.Device.Program.Model.DevicePlayListData>>  onResult,Dictionary<string, string> paramInfo)
    {
        if (_deviceProgram == null)
        {
            NLogHelper.LogInfo($"ProgramDownloadService 获取设备节目列表信息");
            onResult(
                ResultData<Brireria.Core.Device.Program.Model.DevicePlayListData>.Error(-1, "deviceProgram is null"));
            return;
        }

        // The caller's callback runs inside the repository's callback after the thumbnails are
        // rewritten, so it receives the same result objects, already changed.
        _deviceProgram.GetDeviceProgramList(result =>
        {
            // 对返回的数据中的thumbnailUrl进行补全处理
            if (result.Code == 0)
            {
                // A successful result with no data or no list is forwarded unchanged.
                var programInfos = result.Data?.programInfos ?? new List<ProgramInfo>();
                foreach (var program in programInfos)
                {
                    CheckThumbnailUrl(program);
                }
            }
            
            onResult(result);
        }, paramInfo);
    }

    /// <summary>
    /// 补全节目缩略图URL，如果以https://开头则不处理
    /// </summary>
    private void CheckThumbnailUrl(ProgramInfo program)
    {
        var url = program.thumbnailUrl ?? "";
        if (! string.IsNullOrEmpty(url) && 
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            program.thumbnailUrl = _deviceModel?.GetImageUrl(url) ?? url;
    }

    /// <summary>
    /// 获取设备节目计数信息
    /// </summary>
    /// <param name="onResult">结果回调</param>
    /// <param name="request">节目计数请求</param>
    public void GetDeviceProgramCounts(Action<ResultData<ProgramCountInfo>> onResult,DeviceProgramCountRequest request)
    {
        if (_deviceProgram == null)
        {
           return;
        }

        _deviceProgram.GetDeviceProgramCounts(onResult.Invoke, request);
    }

   

    #region 节目操作
    
    /// <summary>
    /// 删除方案
    /// </summary>
    public void Delete(SolutionListData solutionListData, Action<ResultData<object>> onSuccess)
    {
        // With no device set, the call is skipped and onSuccess is never invoked. The same holds
        // for the two delete methods below.
        _deviceProgram?.Delete(solutionListData, onSuccess);
    }

    /// <summary>
    /// 删除所有发布媒体文件
    /// </summary>
    public void DeleteAllMedia(Action<ResultData<object>> onSuccess)
    {
        _deviceProgram?.DeleteAllMedia(onSuccess);
    }

    /// <summary>
    /// 除了播放的方案，删除所有发布媒体文件
    /// </summary>
    public void DeleteDeviceAllMediaNotContainPlay(Action<ResultData<object>> onSuccess)
    {
        _deviceProgram?.DeleteAllMediaNotContainPlay(onSuccess);
    }

    /// <summary>
    /// 获取设备当前播放状态信息
    /// </summary>
    /// <returns>
    /// 返回一个Task，可用于异步操作。
    /// 成功时：返回ResultData对象，包含有效的Code、Message和ErrorMessage以及programInfo。
    /// 失败时：返回ResultData对象，Code字段为非0值
    /// </returns>
    public Task<ResultData<Brireria.Core.Device.Program.Model.ProgramInfo>> GetPlayState()
    {
        if (_deviceProgram != null)
        {
            NLogHelper.LogDebug($"节目协议：调用GetPlayState获取播放状态，设备SN: {_deviceModel?.Sn}");
            return _deviceProgram.GetPlayState();
        }
        NLogHelper.LogWarn($"节目协议：GetPlayState失败，deviceProgram为null，设备SN: {_deviceModel?.Sn}");
        // 返回一个表示失败的ResultData
        return Task.FromResult(ResultData<Brireria.Core.Device.Program.Model.ProgramInfo>.Error(-1,"deviceProgram is null"));
    }

   

   


   

    #endregion
        
        /// <summary>
        /// Default query for the first page of 30 programs in descending order. All values are
        /// strings because the dictionary maps strings to strings.
        /// </summary>
        private Dictionary<string,string> _deviceProgramListParamInfo = new Dictionary<string, string>()
        {
            {"page","1"},
            {"pageSize","30"},
            {"sourceList","0,1,3,4,5,6,7"},
            {"sortType","0"},
            {"sortOrder","DESC"}
        };
}
