/*
 * Sends program and media requests for a real device to its gateway endpoints through the shared
 * GatewayProtocol instance, using the DeviceModel held by the base repository on every call. The
 * callback-style methods pass the gateway result unchanged to the supplied delegate and skip it
 * when the delegate is null. The detail, download and playing-state methods instead return the
 * result or a Task. GetJsonFile downloads a file as bytes, saves a local copy and returns it
 * either as text or converted into the requested type.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Program.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Program
{
    /// <summary>
    /// 设备节目请求对象
    /// </summary>
    internal class DeviceProgramRepository : BaseRepository, IDeviceProgramRepository
    {
        public DeviceProgramRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }
        /// <summary>
        /// A no-op progress handler that DownloadFile passes on when the caller gives none, so
        /// Download always receives a callback.
        /// </summary>
        private void defaultHttpProgressCallback(long bytesTransferred, long totalBytes)
        {

        }
        /// <summary>
        /// 获取设备节目列表
        /// </summary>
        /// <returns></returns>
        public void GetDeviceProgramList(Action<ResultData<DevicePlayListData>> onResult, Dictionary<string, string> paramInfo)
        {
            //所有已知端口都进行尝试，不独立尝试                                                                  
            GatewayProtocol.Instance.GetAsync<DevicePlayListData>(result =>//物理设备获取缓存列表
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/play/program/page", paramInfo);
        }

        /// <summary>
        /// 获取设备节目详情
        /// </summary>
        /// <param name="programId"></param>
        /// <returns></returns>
        public ResultData<ProgramInfoData> GetProgramDetailed(string programId)
        {
            // The program id is sent as the single "id" query parameter.
            var paramInfo = new Dictionary<string, string>()
            {
                {"id",programId}
            };
            //所有已知端口都进行尝试，不独立尝试                                                                  
            var result = GatewayProtocol.Instance.Get<ProgramInfoData>(DeviceModel, "/terminal/core/v1/play/program/info-id", paramInfo);
            return result;
        }

        /// <summary>
        /// 获取Json格式的远程文件
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public ResultData<T> GetJsonFile<T>(string remotePath, string folder) where T : class
        {
            // The bytes come from the shared file-download endpoint, with remotePath naming the
            // file on the device.
            var result = GatewayProtocol.Instance.DownloadBytes(DeviceModel, remotePath, "/terminal/tools/v1/file/download");

            // A null byte result produces error code -1002, and nothing is written or parsed in
            // that case.
            if (result.Result != null)
            {
                var jsonStr = System.Text.Encoding.UTF8.GetString(result.Result);
                try
                {
                    // The local copy is named after the last segment of remotePath. Example:
                    // "a/b/list.json" with folder "cache" gives "cache/list.json". A null folder
                    // leaves just the file name, which is resolved against the current directory.
                    FileHelper.WriteText(Path.Combine(folder ?? "", Path.GetFileName(remotePath)), jsonStr);
                }
                catch (Exception ex)
                {
                    // A failed write is only logged, and the downloaded text is still returned.
                    NLogHelper.LogError("GetJsonFile write error ", ex);
                }
                if (typeof(T) != typeof(string))//如果不是字符串格式
                {
                    var Obj = iJsonConvert.DeserializeObject<T>(jsonStr);//将json格式字符串转换为指定类型的对象
                    return ResultData<T>.Success(Obj);//成功
                }
                // When T is string, "as T" gives back the decoded text itself.
                return ResultData<T>.Success(jsonStr as T);//成功
            }
            return ResultData<T>.Error(-1002);//回json格式文件为空
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        /// <param name="httpProgressCallback"></param>
        /// <returns></returns>
        public ResultData<GatewayFilePath> DownloadFile(string remotePath, string localPath, HttpProgressCallback httpProgressCallback = null)
        {
            // The endpoint, then localPath, then remotePath are passed to Download in that order.
            return GatewayProtocol.Instance.Download(DeviceModel, "/terminal/tools/v1/file/download", localPath, remotePath, httpProgressCallback ?? defaultHttpProgressCallback);
        }

        /// <summary>
        /// 删除节目
        /// </summary>
        /// <param name="deleteList"></param>
        /// <param name="onResult"></param>
        public void Delete(SolutionListData deleteList, Action<ResultData<object>> onResult)
        {
            // Deletion is a PUT with no query parameters; the whole SolutionListData is serialized
            // as the JSON body.
            GatewayProtocol.Instance.PutAsync<object>(result =>
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/play/program/list/delete/delete", null, iJsonConvert.SerializeObject(deleteList));
        }

        /// <summary>
        /// 获取设备节目数量
        /// </summary>
        /// <param name="request">查询条件</param>
        /// <param name="onResult">回调</param>
        public void GetDeviceProgramCounts(Action<ResultData<ProgramCountInfo>> onResult, DeviceProgramCountRequest request)
        {
            // The count filter travels as query parameters built from the request, over PUT with
            // no body.
            GatewayProtocol.Instance.PutAsync<ProgramCountInfo>(result =>
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/play/program/count", DeviceProgramCountRequest.ToDictionary(request), null);
        }

        /// <summary>
        /// 清理全部媒体资源（包含播放中的媒体资源）
        /// </summary>
        /// <param name="onSuccess"></param>
        public void DeleteAllMedia(Action<ResultData<object>> onSuccess)
        {
            // The "all" endpoint clears every media resource, including the one playing, while
            // DeleteAllMediaNotContainPlay uses the "unused" endpoint.
            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                onSuccess?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/media/clear/all");
        }

        /// <summary>
        /// 清理全部媒体资源（不包含播放中的媒体资源）
        /// </summary>
        /// <param name="onSuccess"></param>
        public void DeleteAllMediaNotContainPlay(Action<ResultData<object>> onSuccess)
        {
            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                onSuccess?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/media/clear/unused");
        }

        /// <summary>
        /// 侧边栏获取当前播放方案
        /// </summary>
        /// <returns></returns>
        public Task<ResultData<ProgramInfo>> PutPlaySolution()
        {
            // Reads the current play solution by sending a PUT to the playing/get endpoint.
            return GatewayProtocol.Instance.PutTask<ProgramInfo>(DeviceModel, "/terminal/core/v1/play/program/playing/get");
        }

        /// <summary>
        /// 获取正在播放的节目(主节目)
        /// 侧边栏控制获取播放状态；局域网多屏扫码查找进度
        /// </summary>
        /// <returns></returns>
        public Task<ResultData<ProgramInfo>> GetPlayState()
        {
            // The GET counterpart of PutPlaySolution, sent to the playing endpoint.
            return GatewayProtocol.Instance.GetTask<ProgramInfo>(DeviceModel, "/terminal/core/v1/play/program/playing");
        }

        /// <summary>
        /// 压缩程序包到指定路径
        /// </summary>
        /// <param name="identifier">程序标识</param>
        /// <param name="path">目标路径，可选。如果为空，则使用默认路径：/home/tmp/compression/{identifier}</param>
        /// <param name="onResult">回调函数，返回压缩包的绝对路径</param>
        public void CompressProgram(string identifier, string path, Action<ResultData<ProgramCompressResponse>> onResult)
        {
            NLogHelper.LogInfo($"节目协议：调用设备压缩接口，设备SN: {DeviceModel?.Sn}, identifier: {identifier}, 指定路径: {path ?? "使用默认路径"}");

            // The identifier is always sent. The path is added only when it is non-empty, so an
            // empty path lets the device choose the location.
            var requestParams = new Dictionary<string, object>
            {
                { "identifier", identifier }
            };
            if (!string.IsNullOrEmpty(path))
            {
                requestParams.Add("path", path);
            }

            GatewayProtocol.Instance.PostAsync<ProgramCompressResponse>(result =>
            {
                // Success is logged only when the flag is set and Data is present. The callback
                // receives the same result in every case.
                if (result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogInfo($"节目协议：设备压缩接口调用成功，设备SN: {DeviceModel?.Sn}, identifier: {identifier}, 压缩包路径: {result.Data.AbsolutePath}");
                }
                else
                {
                    NLogHelper.LogWarn($"节目协议：设备压缩接口调用失败，设备SN: {DeviceModel?.Sn}, identifier: {identifier}, Code: {result.Code}, Message: {result.Message}");
                }
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/program/compress", null, iJsonConvert.SerializeObject(requestParams));
        }

        /// <summary>
        /// 删除设备上的文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="onResult">回调函数</param>
        public void DeleteFile(string filePath, Action<ResultData<object>> onResult)
        {
            // The device path goes in the JSON body under the key "url".
            var requestParams = new Dictionary<string, object>
            {
                { "url", filePath }
            };

            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                onResult?.Invoke(result);
            }, DeviceModel, "/terminal/core/v1/file/delete", null, iJsonConvert.SerializeObject(requestParams));
        }
    }
}
