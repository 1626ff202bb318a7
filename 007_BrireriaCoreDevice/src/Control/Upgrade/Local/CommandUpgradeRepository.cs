/*
 * Drives a local firmware upgrade of one device over its TCP sessions and FTP: UploadFile pushes a
 * package, FileIsExist checks its md5 on the device, FeasibilityVerification asks whether the
 * upgrade can proceed, SendUpgrade starts it and DeleteFile removes the file. The device-side
 * commands address files as FILE_PATHPRE plus the bare file name. Requests go onto the request
 * queue that a TCP session manager keeps for DeviceModel.Sn, and results come back through
 * callbacks or an awaited task. When no queue exists for the device, the call reports ConnectFail
 * at once. The class keeps no state of its own beyond the DeviceModel passed to the base
 * constructor.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Tcp;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.Auth;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Core.Device.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.Core.Device.Control.Upgrade.Local
{
    /// <summary>
    /// Implements IUpgradeRepository for a device reached on the local network; DeviceModel.Sn
    /// selects the TCP queue, and DeviceModel supplies the login password and the FTP credentials.
    /// </summary>
    public class CommandUpgradeRepository : BaseRepository, IUpgradeRepository
    {
        /// <summary>
        /// 文件存储路径
        /// </summary>
        public const string FILE_PATHPRE = "/cache/";

        /// <summary>
        /// ftp用户名
        /// </summary>
        private const string FTP_NAME = "supervisor";

        public CommandUpgradeRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// Asks the device to delete FILE_PATHPRE + fileName; any success response counts as
        /// deleted, whatever its payload.
        /// </summary>
        public void DeleteFile(string fileName, long? fileSize, Action<ResultData<bool>> onResult)
        {
            FileUrl fileUrl = new FileUrl()
            {
                Url = FILE_PATHPRE + fileName
            };
            // The error callback forwards only the device's error code; the description is
            // dropped.
            var request = new ObjectRequest<FileUrl, object>(2, 3, 0, 0, fileUrl, (o,c) => { onResult?.Invoke(ResultData<bool>.Success(true)); }, (description, errorCode) =>
            {
                onResult?.Invoke(ResultData<bool>.Error(errorCode));
            });
            // The queue is looked up by serial number on the main business session; a null queue
            // means there is no session for this device, so nothing is sent.
            var queue = BaseComponent.Services.NetworkServices.TcpManager.Instance.MainBusinessSessionManager.GetRequestQueue(this.DeviceModel.Sn);
            if (queue != null)
            {
                queue.Add(request);
            }
            else
            {
                onResult?.Invoke(ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "tcp 未连接"));
            }
        }

        /// <summary>
        /// Bridges the callback-based request to an awaitable result through a
        /// TaskCompletionSource; upgradePageInfo is sent unchanged as the request body.
        /// </summary>
        public async Task<ResultData<bool>> FeasibilityVerification(string upgradePageInfo)
        {
            var tcs = new TaskCompletionSource<ResultData<bool>>();
            ResultData<bool> resultData = null;
            var request = new ObjectRequest<object, object>(12, 19, 0, 0, upgradePageInfo,
                (o, c) =>
                {
                    resultData = ResultData<bool>.Success(true);
                    // TrySetResult ignores any later completion instead of throwing.
                    tcs.TrySetResult(resultData);
                },
                (error, errorCode) =>
                {
                    resultData = ResultData<bool>.Error(errorCode);
                    tcs.TrySetResult(resultData);
                });

            var queue = BaseComponent.Services.NetworkServices.TcpManager.Instance.MainBusinessSessionManager.GetRequestQueue(this.DeviceModel.Sn);
            if (queue == null)
            {
                return ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "TCP未连接");
            }

            queue.Add(request);

            // 设置30秒超时保护（避免无限等待）
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var resultTask = await Task.WhenAny(tcs.Task, timeoutTask);

            // On timeout the request stays in the queue, and a later reply completes tcs with no
            // one observing it; for example, a reply at 31 s still yields ConnectTimeout.
            if (resultTask == timeoutTask)
            {
                return ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectTimeout, "TCP请求超时");
            }

            // tcs.Task has already finished here, so this await returns without waiting.
            return await tcs.Task;
        }

        /// <summary>
        /// Reports Success(true) when the device's md5 for FILE_PATHPRE + fileName equals fileMd5,
        /// Success(false) when it differs, and Error when the request fails or the response is not
        /// a FileMd5.
        /// </summary>
        public void FileIsExist(string fileName, string fileMd5, long? fileSize, Action<ResultData<bool>> onResult)
        {
            FileUrl fileUrl = new FileUrl()
            {
                Url = FILE_PATHPRE + fileName
            };
            var request = new Brireria.Base.Network.Tcp.ObjectRequest<FileUrl, FileMd5>(2, 5, 1, 0, fileUrl, (o, c) =>
            {
                // A response that does not deserialize to FileMd5 becomes an error carrying the
                // response code c.
                if(o is FileMd5 fileMd5Result)
                {
                    // Plain string equality, so case must match: the same digest in upper-case and
                    // lower-case hex counts as different.
                    if(fileMd5Result.Md5 == fileMd5)
                    {
                        onResult?.Invoke(ResultData<bool>.Success(true));
                    }
                    else
                    {
                        onResult?.Invoke(ResultData<bool>.Success(false));
                    }
                }
                else
                {
                    onResult?.Invoke(ResultData<bool>.Error(c));
                }
            }, (description, errorCode) =>
            {
                onResult?.Invoke(ResultData<bool>.Error(errorCode));
            });
            var queue = BaseComponent.Services.NetworkServices.TcpManager.Instance.MainBusinessSessionManager.GetRequestQueue(this.DeviceModel.Sn);
            if(queue != null)
            {
                queue.Add(request);
            }
            else
            {
                onResult?.Invoke(ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "tcp 未连接"));
            }
        }

        /// <summary>
        /// Logs in to the setting session synchronously, then sends the upgrade command on the
        /// sysset session. onResult fires once, from whichever comes first: the response, the error
        /// callback, the no-queue branch or a 15 s watchdog.
        /// </summary>
        public void SendUpgrade(UpgradeParameter upgradeParameter, UpgradeTask task, long? fileSize, Action<ResultData<bool>> onResult)
        {
            // Without a stored password no login is attempted, so the call fails before any
            // request is built.
            if (string.IsNullOrWhiteSpace(this.DeviceModel.Password))
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, this.DeviceModel.Sn + " 密码为空");
                onResult?.Invoke(ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "tcp 未连接"));
                return;
            }

            CommodAuthRespository commodAuthRespository = new CommodAuthRespository(this.DeviceModel);
            var logineResult = commodAuthRespository.CommandLogin(this.DeviceModel.Password, "admin", LoginType.Setting);
            // The call must succeed and both logined and validition must be true; a null Data
            // fails the check.
            if (logineResult.IsSuccess != true || logineResult.Data?.logined != true || logineResult.Data.validition != true)
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, $"{this.DeviceModel.Sn} tcp setting 登陆失败 {logineResult.Code} {logineResult.OriginalData}");
                // 10001 marks a login call that completed but was rejected; a failed call maps to
                // ConnectFail.
                onResult?.Invoke(ResultData<bool>.Error(logineResult.IsSuccess ? 10001 : (int)ErrorResult.ErrorType.ConnectFail, "tcp setting 登陆失败"));
                return;
            }
            NLogHelper.LogInfo(LogModuleType.AppCore, $"{this.DeviceModel.Sn} tcp setting 登陆成功 发送升级指令");

            // Mutates the caller's task, so SourcePath must arrive as the bare file name; passing
            // the same task object twice would prefix FILE_PATHPRE twice.
            task.SourcePath = FILE_PATHPRE + task.SourcePath;
            upgradeParameter.Tasks.Add(task);

            // Shared by both callbacks, the no-queue branch and the watchdog; whichever sets it
            // first delivers the only result.
            bool isResult = false;
            var request = new ObjectRequest<UpgradeParameter, object>(12, 8, 0, 0, upgradeParameter, (o, c) =>
            { 
                if(!isResult)
                {
                    isResult = true;
                    onResult?.Invoke(ResultData<bool>.Success(true)); 
                }
            }, (description, errorCode) =>
            {
                if (!isResult)
                {
                    isResult = true;
                    // 文档只有 0 和 1 影响重试逻辑，4 连接中断算成功避免重试
                    if (errorCode == (int)ErrorResult.ErrorType.ConnectBroken)
                    {
                        onResult?.Invoke(ResultData<bool>.Success(true));
                    }
                    else
                    {
                        onResult?.Invoke(ResultData<bool>.Error(errorCode, description.errorDiscription));
                    }
                }
            });

            // 特殊情况：在系统设置界面终端会主动断开setting连接，需要使用syssetconnect连接
            var queue = BaseComponent.Services.NetworkServices.TcpManager.Instance.SyssetSessionManager.GetRequestQueue(this.DeviceModel.Sn);
            if (queue != null)
            {
                queue.Add(request);
            }
            else
            {
                // Setting the flag here stops the watchdog below from reporting a second result.
                isResult = true;
                onResult?.Invoke(ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "setting tcp 未连接"));
            }

            // Watchdog: if nothing has been reported after 15 seconds, it reports Success(false)
            // so the caller is not left waiting; the queued request itself is not cancelled.
            Task.Run(() =>
            { 
                Thread.Sleep(15000);
                if (!isResult)
                {
                    isResult = true;
                    NLogHelper.LogInfo(LogModuleType.AppCore, this.DeviceModel.Sn + " 发送升级命令超时");
                    onResult?.Invoke(ResultData<bool>.Success(false)); 
                }
            });
        }

        /// <summary>
        /// Uploads localPath as fileName to the device's sysset FTP port, using FTP_NAME and the
        /// device's FTP password. onResult and onProgress are called without null checks, so
        /// callers must supply both.
        /// </summary>
        public void UploadFile(string fileName, string localPath, long? fileSize, Action<ResultData<bool>> onResult, Action<long, long> onProgress)
        {
            string ftpPassword = this.DeviceModel.GetFtpPassword();
            // Fails before opening any connection when no FTP password is configured.
            if (string.IsNullOrWhiteSpace(ftpPassword))
            {
                Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.AppCore, $"{this.DeviceModel.Sn} {fileName} {localPath} 未设置ftp密码");
                onResult(ResultData<bool>.Error((int)ErrorResult.ErrorType.ConnectFail, "未设置ftp密码"));
                return;
            }
            BaseComponent.Services.NetworkServices.FtpManager curlHelper = new BaseComponent.Services.NetworkServices.FtpManager(this.DeviceModel.IpAddress,
            this.DeviceModel.SyssetFtpPort, FTP_NAME, ftpPassword);
            Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.AppCore, $"{this.DeviceModel.Sn} UploadFile {this.DeviceModel.IpAddress} {this.DeviceModel.SyssetFtpPort} {localPath} {FTP_NAME}");
            // The connection is initialised and opened before the asynchronous upload starts, and
            // it is closed only in the completion callback.
            curlHelper.InitCurl();
            curlHelper.ConnectCurl(20, 6000);

            curlHelper.UploadFileForCurlAsync(localPath, fileName, (nowSize, totalSize) =>
            {
                onProgress(nowSize, totalSize);
            }, (errorCode, errorInfo) =>
            {
                // The connection is closed on both the success and the error path before the
                // result is reported.
                curlHelper.CloseCurl();
                curlHelper = null;
                // An error code of 0 reports Success(false); any other code is logged and returned
                // as the error, with errorInfo as the message.
                if (errorCode == 0)
                {
                    onResult(ResultData<bool>.Success(false));
                }
                else
                {
                    Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.AppCore, $"{this.DeviceModel.Sn} error {fileName} {localPath} {errorCode} {errorInfo}");
                    onResult(ResultData<bool>.Error(errorCode, errorInfo.ToString()));
                }
            });
        }
    }

    /// <summary>
    /// JSON body {"url": ...} that carries the device-side path for the delete and md5 queries.
    /// </summary>
    class FileUrl
    {
        [JsonProperty("url")]
        public string Url;
    }

    /// <summary>
    /// JSON response {"md5": ...} that FileIsExist reads.
    /// </summary>
    class FileMd5
    {
        [JsonProperty("md5")]
        public string Md5;
    }
}
