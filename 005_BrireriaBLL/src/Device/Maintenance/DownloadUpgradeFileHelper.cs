/*
 * Downloads upgrade files to local paths through one process-wide instance, and reports progress,
 * success and failure through the OnDownloadComplete event, keyed by the local path. StartDownload
 * records each path in a concurrent dictionary, so a request for a path already in progress is
 * dropped. If the file already exists, success is reported at once. Otherwise Download fetches
 * into a temporary sibling path and retries on code 512. DownloadSuccess then checks the MD5
 * before renaming the temporary file into place. The dictionary entry is removed once a download
 * reaches its final outcome.
 */
using System.Collections.Concurrent;
using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Upgrade;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Device.Maintenance
{
    public class DownloadUpgradeFileHelper
    {
        #region  单例

        private static DownloadUpgradeFileHelper? _instance;
        private static readonly object InstanceLock = new object();
        private DownloadUpgradeFileHelper() { }
        public static DownloadUpgradeFileHelper Instance
        {
            get
            {
                // Fast path without taking the lock; the second null check inside the lock keeps
                // two racing first callers from creating two instances.
                if (_instance != null) return _instance;
                lock (InstanceLock)
                {
                    if (_instance == null)
                        _instance = new DownloadUpgradeFileHelper();
                }
                return _instance;
            }
        }
        #endregion

        #region 文件下载

        public delegate void DownloadCallback(string loaclPath, DownloadType downloadType, TransferringResult? transferringResult = null);

        public event DownloadCallback? OnDownloadComplete;

        /// <summary>
        /// An entry exists only while a download for that local path is in progress, so repeated
        /// requests for the same path are not downloaded in parallel.
        /// </summary>
        private readonly ConcurrentDictionary<string, DownloadRequest> _downloadTasks = new();


        public void StartDownload(string localPath, DownloadRequest downloadRequest)
        {
            // A duplicate request returns silently and gets no event of its own; the caller learns
            // the outcome only from the event raised for the first request.
            if (!_downloadTasks.TryAdd(localPath, downloadRequest))
                return;
            if (!Brireria.Base.Uitls.FileHelper.IsExistFile(localPath))
            {
                Download(localPath, downloadRequest);
            }
            else
            {
                // An existing file counts as a success without any MD5 check, and the entry is
                // removed straight away.
                OnDownloadComplete?.Invoke(localPath, DownloadType.Success, null);
                _downloadTasks.Remove(localPath, out _);
            }
        }

        private void Download(string localPath, DownloadRequest downloadRequest, int tryCount = 0)
        {
            var localPathTemp = FileHelper.AddSuffix(localPath, "_temp");
            // Removes a temporary file left by an earlier attempt, so each attempt writes from
            // empty.
            FileHelper.DeleteFile(localPathTemp);
            NLogHelper.LogInfo(LogModuleType.Device, $"文件下载路径:{downloadRequest.Url} {localPathTemp}");
            brireria.Core.Device.Protocol.HttpsProtocol.Instance.DownloadAsync<string>((res) =>
            {
                // tryCount is pre-incremented: the first 512 makes it 1 and the second makes it 2,
                // and both retry; the third makes it 3, which falls through to the success check,
                // so there are at most three attempts. The early return leaves the dictionary
                // entry in place for the retry.
                if (res.Code == 512 && ++tryCount < 3)
                {
                    Download(localPath, downloadRequest, tryCount);
                    return;
                }
                else if (res.IsSuccess)
                {
                    DownloadSuccess(localPath, downloadRequest, localPathTemp);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"文件下载失败:{localPathTemp} {res.Code}");
                    OnDownloadComplete?.Invoke(localPath, DownloadType.Failed, null);
                }
                // Runs after both success and failure, so a later StartDownload for the same path
                // can proceed.
                _downloadTasks.Remove(localPath, out _);
            }, downloadRequest.Url, null, localPathTemp, null, (transferred, total) =>
            {
                // Progress is raised on the same event as the final result, so subscribers must
                // tell them apart by DownloadType.Transferring.
                OnDownloadComplete?.Invoke(localPath, DownloadType.Transferring, new TransferringResult(total, transferred));
            });
        }

        private void DownloadSuccess(string localPath, DownloadRequest downloadRequest, string localPathTemp)
        {
            // On an MD5 mismatch the temporary file stays on disk until the next attempt deletes
            // it.
            if (downloadRequest.MD5!=FileManager.GetMD5WithFilePath(localPathTemp))
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"文件MD5不一致:{localPathTemp}");
                OnDownloadComplete?.Invoke(localPath, DownloadType.Failed, null);
            }
            else if (!FileHelper.RenameFile(localPathTemp, downloadRequest.LocalPath))
            {
                // The rename target is downloadRequest.LocalPath, and a rename that returns false
                // is reported as Failed.
                NLogHelper.LogInfo(LogModuleType.Device, $"重命名文件失败:{localPathTemp}");
                OnDownloadComplete?.Invoke(localPath, DownloadType.Failed, null);
            }
            else
            {
                OnDownloadComplete?.Invoke(localPath, DownloadType.Success, null);
            }
        }

        #endregion
    }
}
