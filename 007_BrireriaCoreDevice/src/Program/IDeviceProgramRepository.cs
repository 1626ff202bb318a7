using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using Brireria.Core.Device.Program.Model;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brireria.Core.Device.Program;

/// <summary>
/// The interface mixes callback methods, task-returning methods and synchronous methods returning
/// ResultData, so callers cannot assume one calling style across it; check each member before
/// wrapping it in async code.
/// </summary>
public interface IDeviceProgramRepository
{
    /// <summary>
    /// 获取设备节目列表
    /// </summary>
    /// <param name="onResult">回调函数</param>
    /// <param name="paramInfo">请求参数</param>
    void GetDeviceProgramList(
        Action<ResultData<DevicePlayListData>> onResult, Dictionary<string, string> paramInfo);

    /// <summary>
    /// 调用播放方案同步接口
    /// </summary>
    /// <returns></returns>
    Task<ResultData<ProgramInfo>> PutPlaySolution();


    /// <summary>
    /// 获取播放进度
    /// </summary>
    /// <returns></returns>
    Task<ResultData<ProgramInfo>> GetPlayState();


    /// <summary>
    /// 获取设备节目统计数据
    /// </summary>
    /// <param name="onResult">回调函数</param>
    /// <param name="request">请求参数</param>
    void GetDeviceProgramCounts(
        Action<ResultData<ProgramCountInfo>> onResult,
        DeviceProgramCountRequest request);


    /// <summary>
    /// 获取详细signage_data文件
    /// </summary>
    /// <param name="programId">节目ID</param>
    /// <returns>节目详细信息</returns>
    ResultData<ProgramInfoData> GetProgramDetailed(string programId);


    /// <summary>
    /// 获取json文件
    /// </summary>
    /// <param name="remotePath">文件路径</param>
    /// <param name="folder">文件夹</param>
    ResultData<T> GetJsonFile<T>(string remotePath, string folder) where T : class;

    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="remotePath">远程路径</param>
    /// <param name="localPath">本地路径</param>
    ResultData<GatewayFilePath> DownloadFile(string remotePath, string localPath, HttpProgressCallback? httpProgressCallback = null);


    /// <summary>
    /// 删除列表
    /// </summary>
    /// <param name="deleteList"></param>
    /// <param name="onSuccess"></param>
    void Delete(SolutionListData deleteList, Action<ResultData<object>> onSuccess);

    /// <summary>
    /// 删除所有节目
    /// </summary>
    void DeleteAllMedia(Action<ResultData<object>> onSuccess);

    /// <summary>
    /// 删除插播之外的媒体文件
    /// </summary>
    /// <param name="onSuccess"></param>
    void DeleteAllMediaNotContainPlay(Action<ResultData<object>> onSuccess);
    /// <summary>
    /// 压缩节目
    /// </summary>
    void CompressProgram(string identifier, string path, Action<ResultData<ProgramCompressResponse>> onResult);
    /// <summary>
    /// 删除文件
    /// </summary>
    void DeleteFile(string filePath, Action<ResultData<object>> onResult);
};
