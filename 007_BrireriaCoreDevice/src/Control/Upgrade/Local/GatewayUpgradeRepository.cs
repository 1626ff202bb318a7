/*
 * Carries out upgrade-package file work on a device through the gateway protocol: checking whether
 * a file is present, uploading it, deleting it, verifying feasibility and sending the upgrade
 * command. Each file method first asks DeviceModel.GetIsStoragePath(). When that is false, the
 * remote path is the fixed FILE_PATHPRE plus the file name. When it is true,
 * GetFileStoragePathAsync asks the device for a storage directory and an existence flag, and
 * CombineRemotePath joins that directory with the name. Results come back through the onResult
 * callback, except for FeasibilityVerification, which returns a task.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Upgrade.Local
{
    public class GatewayUpgradeRepository : BaseRepository, IUpgradeRepository
    {
        /// <summary>
        /// Fixed remote directory used only when the device reports no storage-path support. File
        /// names are appended directly, so the trailing slash must stay.
        /// </summary>
        public const string FILE_PATHPRE = "/sdcard/nova/viplex_terminal/cache/";

        /// <summary>
        /// Sent as the fileType query value by GetFileStoragePathAsync for every lookup in this
        /// class.
        /// </summary>
        private const int FILE_TYPE_UPGRADE_PACKAGE = 1;

        public GatewayUpgradeRepository(DeviceModel deviceModel) : base(deviceModel)
        {

        }

        /// <summary>
        /// Because this is async void, the caller cannot await it or catch its exceptions; the
        /// outcome reaches the caller only through onResult, which is skipped when null.
        /// </summary>
        public async void DeleteFile(string fileName, long? fileSize, Action<ResultData<bool>> onResult)
        {
            bool isStoragePath = DeviceModel.GetIsStoragePath();
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} GetIsStoragePath 结果: {isStoragePath}");

            if (!isStoragePath)
            {
                // In non-storage-path mode this deletes FILE_PATHPRE + fileName in a single
                // request and returns, with no existence check first.
                GatewayProtocol.Instance.DeleteAsync(new GatewayProtocolCallBack<string>((res) =>
                {
                    if (res.IsSuccess)
                    {
                        onResult?.Invoke(ResultData<bool>.Success(true));
                    }
                    else
                    {
                        onResult?.Invoke(ResultData<bool>.Error(res.Code, res.OriginalMessage));
                    }
                }), DeviceModel, "/terminal/tools/v1/file", new Dictionary<string, string>
                {
                    { "filePath", FILE_PATHPRE + fileName },
                });
                return;
            }

            // GetIsStoragePath=true，先查询存储路径再删除
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} 使用新能力集，开始获取存储路径");
            // The MD5 is left empty for this lookup because deletion only needs the directory and
            // the existence flag.
            var pathResult = await GetFileStoragePathAsync(fileName, string.Empty, fileSize);

            // An empty StorageDir counts as a failure too, so the error can carry the lookup's
            // code and message even when IsSuccess was true.
            if (!pathResult.IsSuccess || pathResult.Data == null || string.IsNullOrEmpty(pathResult.Data.StorageDir))
            {
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} 获取存储路径失败 Code:{pathResult.Code} Message:{pathResult.OriginalMessage}");
                onResult?.Invoke(ResultData<bool>.Error(pathResult.Code, pathResult.OriginalMessage));
                return;
            }

            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} 获取存储路径成功 StorageDir:{pathResult.Data.StorageDir} IsExist:{pathResult.Data.IsExist}");

            // A file that is not there counts as already deleted, so no delete request is sent.
            if (!pathResult.Data.IsExist)
            {
                // 文件不存在，视为删除成功
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} 文件不存在，直接返回成功");
                onResult?.Invoke(ResultData<bool>.Success(true));
                return;
            }

            string fullRemotePath = CombineRemotePath(pathResult.Data.StorageDir, fileName);
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} DeleteFile {fileName} 存储路径 组合完整路径: {fullRemotePath}");
            GatewayProtocol.Instance.DeleteAsync(new GatewayProtocolCallBack<string>((res) =>
            {
                if (res.IsSuccess)
                {
                    onResult?.Invoke(ResultData<bool>.Success(true));
                }
                else
                {
                    onResult?.Invoke(ResultData<bool>.Error(res.Code, res.OriginalMessage));
                }
            }), DeviceModel, "/terminal/tools/v1/file", new Dictionary<string, string>
            {
                { "filePath", fullRemotePath },
            });
        }

        /// <summary>
        /// The page info string is sent as the PUT body with no query parameters. Any success maps
        /// to true, and the response content is ignored.
        /// </summary>
        public async Task<ResultData<bool>> FeasibilityVerification(string upgradePageInfo)
        {
            var result = await GatewayProtocol.Instance.PutTask<object>(DeviceModel, "/terminal/core/v1/upgrade/verify/feasibility", null, upgradePageInfo);

            if (result.IsSuccess)
            {
                return ResultData<bool>.Success(true);
            }
            else
            {
                return ResultData<bool>.Error(result.Code, result.OriginalMessage);
            }
        }

        /// <summary>
        /// Reports true only when the file is present and, if an MD5 was given, the remote key
        /// equals that MD5. Lookup or request failures come back as errors rather than as false.
        /// </summary>
        public async void FileIsExist(string fileName, string fileMd5, long? fileSize, Action<ResultData<bool>> onResult)
        {
            bool isStoragePath = DeviceModel.GetIsStoragePath();
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} GetIsStoragePath 结果: {isStoragePath}");

            if (!isStoragePath)
            {
                // 非存储路径模式，走原逻辑
                GatewayProtocol.Instance.GetAsync(new GatewayProtocolCallBack<string>((res) =>
                {
                    if (res.IsSuccess)
                    {
                        // The device's returned key is compared with fileMd5 as plain ordinal
                        // strings, so a difference in letter case counts as a mismatch.
                        onResult?.Invoke(ResultData<bool>.Success(res.Data == fileMd5));
                    }
                    else
                    {
                        onResult?.Invoke(ResultData<bool>.Error(res.Code, res.OriginalMessage));
                    }
                }), DeviceModel, "/terminal/tools/v1/file/download/quick/key", new Dictionary<string, string>
                {
                    { "filePath", FILE_PATHPRE + fileName },
                });
                return;
            }

            // GetIsStoragePath=true，先查询存储路径
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 使用新能力集，开始获取存储路径 FileMd5:{fileMd5}");
            var pathResult = await GetFileStoragePathAsync(fileName, fileMd5, fileSize);

            // Unlike the other methods, this one does not reject an empty StorageDir. If the file
            // is then reported present, CombineRemotePath yields the bare file name as the remote
            // path.
            if (!pathResult.IsSuccess || pathResult.Data == null)
            {
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 获取存储路径失败 Code:{pathResult.Code} Message:{pathResult.OriginalMessage}");
                onResult?.Invoke(ResultData<bool>.Error(pathResult.Code, pathResult.OriginalMessage));
                return;
            }

            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 获取存储路径成功 StorageDir:{pathResult.Data.StorageDir} IsExist:{pathResult.Data.IsExist}");

            if (!pathResult.Data.IsExist)
            {
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 文件不存在");
                onResult?.Invoke(ResultData<bool>.Success(false));
                return;
            }

            // 文件存在，验证MD5
            if (!string.IsNullOrEmpty(fileMd5))
            {
                // Only a supplied MD5 triggers the second request, which reads the file's key at
                // the combined path.
                string fullRemotePath = CombineRemotePath(pathResult.Data.StorageDir, fileName);
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 需要验证MD5，完整路径: {fullRemotePath}");

                GatewayProtocol.Instance.GetAsync(new GatewayProtocolCallBack<string>((res) =>
                {
                    if (res.IsSuccess)
                    {
                        bool md5Match = res.Data == fileMd5;
                        NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} MD5验证结果: {md5Match} (期望:{fileMd5} 实际:{res.Data})");
                        onResult?.Invoke(ResultData<bool>.Success(md5Match));
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} FileIsExist {fileName} 获取MD5失败 Code:{res.Code} Message:{res.OriginalMessage}");
                        onResult?.Invoke(ResultData<bool>.Error(res.Code, res.OriginalMessage));
                    }
                }), DeviceModel, "/terminal/tools/v1/file/download/quick/key", new Dictionary<string, string>
                {
                    { "filePath", fullRemotePath },
                });
            }
            else
            {
                // With no MD5 to compare against, existence alone is taken as a match.
                onResult?.Invoke(ResultData<bool>.Success(true));
            }
        }

        /// <summary>
        /// On the success path, task.SourcePath is rewritten in place to the full remote path and
        /// the task is appended to upgradeParameter.Tasks before the PUT, so the caller's objects
        /// are changed even if the request then fails. On a lookup error the method returns before
        /// touching either object.
        /// </summary>
        public async void SendUpgrade(UpgradeParameter upgradeParameter, UpgradeTask task, long? fileSize, Action<ResultData<bool>> onResult)
        {
            bool isStoragePath = DeviceModel.GetIsStoragePath();
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade {task.SourcePath} GetIsStoragePath 结果: {isStoragePath}");

            if (!isStoragePath)
            {
                // For example, a SourcePath of "pkg.zip" becomes FILE_PATHPRE followed by
                // "pkg.zip".
                task.SourcePath = FILE_PATHPRE + task.SourcePath;
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade {task.SourcePath} 使用新能力集，开始获取存储路径 Md5:{task.Md5 ?? string.Empty}");
                // A null Md5 is sent as an empty string. SourcePath still holds the bare name
                // here, so it serves as the file name for both the lookup and the later join.
                var pathResult = await GetFileStoragePathAsync(task.SourcePath, task.Md5 ?? string.Empty, fileSize);

                if (!pathResult.IsSuccess || pathResult.Data == null || string.IsNullOrEmpty(pathResult.Data.StorageDir))
                {
                    NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade {task.SourcePath} 获取存储路径失败 Code:{pathResult.Code} Message:{pathResult.OriginalMessage}");
                    onResult?.Invoke(ResultData<bool>.Error(pathResult.Code, pathResult.OriginalMessage));
                    return;
                }

                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade {task.SourcePath} 获取存储路径成功 StorageDir:{pathResult.Data.StorageDir} IsExist:{pathResult.Data.IsExist}");

                // 文件不存在时不发送升级命令
                if (!pathResult.Data.IsExist)
                {
                    NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade {task.SourcePath} 文件不存在，无法发送升级命令");
                    // Reported as an error with code -1, unlike DeleteFile, which treats a missing
                    // file as success.
                    onResult?.Invoke(ResultData<bool>.Error(-1, "升级文件不存在，无法发送升级命令"));
                    return;
                }

                task.SourcePath = CombineRemotePath(pathResult.Data.StorageDir, task.SourcePath);
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} SendUpgrade 存储路径 组合完整路径: {task.SourcePath}");
            }

            upgradeParameter.Tasks.Add(task);
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<object>((res) =>
            {
                // Response code 4 is also reported to the caller as success. Other failures pass
                // along the raw response data rather than a message.
                if (res.IsSuccess || res.Code == 4)
                {
                    onResult?.Invoke(ResultData<bool>.Success(true));
                }
                else
                {
                    onResult?.Invoke(ResultData<bool>.Error(res.Code, originalData: res.OriginalData));
                }

            }), DeviceModel, "/terminal/emergency/v1/upgrade", null, upgradeParameter);
        }

        /// <summary>
        /// onResult and onProgress are invoked without null checks, so both must be supplied.
        /// </summary>
        public async void UploadFile(string fileName, string localPath, long? fileSize, Action<ResultData<bool>> onResult, Action<long, long> onProgress)
        {
            string toServerpath;

            bool isStoragePath = DeviceModel.GetIsStoragePath();
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} GetIsStoragePath 结果: {isStoragePath}");

            if (!isStoragePath)
            {
                toServerpath = FILE_PATHPRE + fileName;
            }
            else
            {
                // 需要存储路径，调用获取存储路径接口
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} 使用新能力集，开始获取存储路径");
                // The MD5 is left empty because the lookup here only needs the directory; an
                // existing file is logged and then overwritten rather than skipped.
                var pathResult = await GetFileStoragePathAsync(fileName, string.Empty, fileSize);

                if (!pathResult.IsSuccess || pathResult.Data == null || string.IsNullOrEmpty(pathResult.Data.StorageDir))
                {
                    NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} 获取存储路径失败 Code:{pathResult.Code} Message:{pathResult.OriginalMessage}");
                    onResult(ResultData<bool>.Error(pathResult.Code, pathResult.OriginalMessage));
                    return;
                }

                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} 获取存储路径成功 StorageDir:{pathResult.Data.StorageDir} IsExist:{pathResult.Data.IsExist}");

                // 如果目标文件已存在，继续上传（会覆盖原路径已存在的同名文件）
                if (pathResult.Data.IsExist)
                {
                    NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} 文件已存在，将覆盖上传");
                }

                // 使用存储路径上传
                toServerpath = CombineRemotePath(pathResult.Data.StorageDir, fileName);
                NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} UploadFile {fileName} 存储路径 组合完整路径: {toServerpath}");
            }

            // Sends the file at localPath to toServerpath and forwards each progress report from
            // the transfer unchanged as (transferred, total).
            GatewayProtocol.Instance.UploadAsync(new GatewayProtocolCallBack<GatewayFilePath>((res) =>
            {
                if (res.IsSuccess)
                {
                    onResult(ResultData<bool>.Success(false));
                }
                else
                {
                    // On failure, the device serial, both paths, the response code and the raw
                    // response data are logged before the error is returned.
                    NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} {fileName} {localPath} {res.Code} {res.OriginalData}");
                    onResult(ResultData<bool>.Error(res.Code, res.OriginalData));
                }
            }), DeviceModel, "/terminal/tools/v1/file/uploadUseBinary", localPath, toServerpath, new HttpProgressCallback((transferred, total) =>
            {
                onProgress(transferred, total);
            }));
        }

        /// <summary>
        /// Builds the query for the storage-path lookup and returns the GET task without awaiting
        /// it. fileSize is added only when it has a value. For example, fileName "a.zip" with a
        /// null MD5 and no size gives the query fileType=1, fileName=a.zip, fileMD5=(empty).
        /// </summary>
        private Task<ResultData<FileStoragePathResult>> GetFileStoragePathAsync(string fileName, string fileMd5, long? fileSize)
        {
            var queryParameters = new Dictionary<string, string>
            {
                { "fileType", FILE_TYPE_UPGRADE_PACKAGE.ToString() },
                { "fileName", fileName },
                { "fileMD5", fileMd5 ?? string.Empty },
            };
            if (fileSize.HasValue)
            {
                queryParameters.Add("fileSize", fileSize.Value.ToString());
            }
            NLogHelper.LogInfo(LogModuleType.压测, $"{DeviceModel.Sn} 存储路径 GetFileStoragePathAsync 调用参数 FileName:{fileName} FileMd5:{fileMd5 ?? string.Empty} FileSize:{(fileSize.HasValue ? (object)fileSize.Value : null)} FileType:{FILE_TYPE_UPGRADE_PACKAGE}");
            return GatewayProtocol.Instance.GetTask<FileStoragePathResult>(DeviceModel, "/terminal/emergency/v1/file/storage/path", queryParameters);
        }

        /// <summary>
        /// Joins a directory and a name with exactly one added slash: "/data/up" or "/data/up/"
        /// with "a.zip" both give "/data/up/a.zip". A null or empty directory returns the name
        /// alone, and a name that starts with a slash is not trimmed.
        /// </summary>
        private static string CombineRemotePath(string storageDir, string fileName)
        {
            if (string.IsNullOrEmpty(storageDir))
            {
                return fileName;
            }

            if (!storageDir.EndsWith("/"))
            {
                storageDir += "/";
            }

            return storageDir + fileName;
        }
    }

    /// <summary>
    /// Response body of the storage-path lookup: the directory the device gives for the file and
    /// the existence flag that every caller branches on.
    /// </summary>
    internal class FileStoragePathResult
    {
        [JsonProperty("storageDir")]
        public string StorageDir { get; set; }

        [JsonProperty("isExist")]
        public bool IsExist { get; set; }
    }
}
