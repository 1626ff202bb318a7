/*
 * Publishes a program to one terminal through the gateway as a chain of asynchronous calls, where
 * each call's callback starts the next step. Publish checks the request and stores it.
 * StartTransfer then announces sizes and media names to a start endpoint, with retries. The reply
 * decides which media still need sending and which storage folder receives them, and when fonts
 * are included, the terminal's known fonts and font folder are fetched first. TransferNextFile
 * next uploads _fileList one entry at a time, and EndTransfer confirms the program once the index
 * passes the end. Outcomes of a started publish reach the caller through OnRequestCallback, and
 * progress is reported as whole percents of _allFileSize.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Control.Publish.Lan;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.TaskCenter;
using Polly;

namespace brireria.Core.Device.Control.Publish
{
    /// <summary>
    /// Holds the state of one publish at a time. Each Publish call rewrites the fields below, and
    /// the callbacks of the chain read them, so a second publish is refused while _isPublishing is
    /// set.
    /// </summary>
    public class PublishRepository : BaseRepository, IPublishRepository
    {
        /// <summary>
        /// Files still to send, sorted by file type and unique by local path. CheckStartResData
        /// removes the media the terminal already has, and _curFileIndex walks what is left.
        /// </summary>
        private List<Model.Publish.FileDetailInfo> _fileList = new List<Model.Publish.FileDetailInfo>();
        private bool _isPublishing = false;
        /// <summary>
        /// Token from the caller's source. CheckIsCancel treats a default token as never cancelled.
        /// </summary>
        private CancellationToken _publishCt;
        /// <summary>
        /// Sum of the declared FileSize of the entries in _fileList, minus the media removed later.
        /// It is both the free-space threshold in CheckSize and the denominator of the progress
        /// percent.
        /// </summary>
        private long _allFileSize = 0;
        private int _curFileIndex = 0;
        /// <summary>
        /// Remote folder for media, chosen by CheckTheDiskSize. When it is blank, a media upload
        /// fails with code 7.
        /// </summary>
        private string _mediaFtpPath = string.Empty;
        /// <summary>
        /// Name of the first thumbnail in _fileList, used to build the thumbnail URL in
        /// EndTransfer. Publish clears it.
        /// </summary>
        private string _programThumbnailPicName = string.Empty;
        private Model.Publish.Enum.SolutionType _solutionType;
        private Model.Publish.programInfoData _programInfoData;
        private Model.Publish.Enum.StorageDeviceType _storageDeviceType;
        private Core.Device.Control.Publish.RequestCallback? _requestCallback;
        private Core.Device.Control.Publish.ProgressCallback? _progressCallback;
        private string _programName = string.Empty;
        /// <summary>
        /// Passed unchanged into the end-transfer request.
        /// </summary>
        private bool _playImmediately = true;

        public PublishRepository(DeviceModel deviceModel) : base(deviceModel)
        {

        }

        /// <summary>
        /// Clears the busy flag before invoking, so the callback may start another publish. Codes
        /// sent: 0 success, 2 cancelled, 3 start-transfer failure, 4 end-transfer failure, 5 file
        /// check error, 6 upload failure, 7 no usable space or media folder, 10 terminal error type
        /// on end.
        /// </summary>
        private void OnRequestCallback(int code, string message = "")
        {
            _isPublishing = false;
            _requestCallback?.Invoke(ResultData<string>.Create(code, message));
        }

        /// <summary>
        /// Returns as soon as the start request is under way, and results arrive later through
        /// requestCallback. A busy instance answers Error(1), and a request that is not a
        /// PublishRequest or has a blank name answers Error(-1). Both rejections reply directly,
        /// without touching any state.
        /// </summary>
        public void Publish(ProgressCallback progressCallback, Core.Device.Control.Publish.RequestCallback requestCallback, List<Model.Publish.FileDetailInfo> fileDetailInfos, BasePublishRequest basePublishRequest, CancellationTokenSource? cancellationTokenSource = null)
        {
            if (_isPublishing)
            {
                requestCallback?.Invoke(ResultData<string>.Error(1));
                return;
            }

            // The type pattern both tests the runtime type and binds publishRequest, so a plain
            // BasePublishRequest is rejected here.
            if (basePublishRequest is PublishRequest publishRequest == false || string.IsNullOrWhiteSpace(publishRequest.ProgramName) == true)
            {
                requestCallback?.Invoke(ResultData<string>.Error(-1));
                return;
            }

            //打印当前发布节目信息
            NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，开始发布");

            //存储CancellationToken
            if (cancellationTokenSource != null)
            {
                // Without a source, the token field is not rewritten.
                _publishCt = cancellationTokenSource.Token;
            }

            //按文件类型升序排列
            fileDetailInfos.Sort((x, y) => x.FileType.CompareTo(y.FileType));

            //根据文件路径去重
            _fileList = fileDetailInfos.GroupBy(x => x.FileInfo.Path).Select(y => y.First()).ToList();

            // The list is sorted before the GroupBy, so for a path listed twice, the copy kept is
            // one with the lowest FileType. The sort also fixes the upload order, since
            // TransferNextFile walks _fileList by index. The caller's list is sorted in place.
            _storageDeviceType = publishRequest.StorageDeviceType;
            _solutionType = publishRequest.SolutionType;
            _programInfoData = publishRequest.ProgramInfoData;
            _requestCallback = requestCallback;
            // The busy flag is set only after all checks pass, so the rejections above never
            // disturb a running publish.
            _isPublishing = true;
            _programName = publishRequest.ProgramName;
            _playImmediately = publishRequest.PlayImmediately;

            //发布进度
            _progressCallback = progressCallback;

            //发布数据
            _programThumbnailPicName = string.Empty;

            // The counters, such as _curFileIndex, _transferred, _progress and _allFileSize, are
            // reset here, so a later publish on the same instance starts from zero.
            _curFileIndex = 0;
            _transferred = 0;
            _progress = 0;
            _allFileSize = 0;
            StartTransfer();
        }

        /// <summary>
        /// Uses the size of the file on disk when the path exists, and otherwise the declared
        /// FileSize.
        /// </summary>
        private static long GetTranscodedMediaFileSize(Model.Publish.FileInfo fileInfo)
        {
            if (string.IsNullOrWhiteSpace(fileInfo.Path) == false && File.Exists(fileInfo.Path) == true)
            {
                return Brireria.Base.Uitls.FileHelper.GetFileSize(fileInfo.Path);
            }
            return fileInfo.FileSize;
        }

        /// <summary>
        /// Splits _fileList into the start request: planlist, thumbnail and font sizes go to
        /// totalSize, and media sizes (from disk) go to totalMediaSize. _allFileSize instead adds
        /// the declared FileSize of every entry, including types counted in neither total. Example:
        /// planlist 2, thumbnail 3 and media declared 100 but 120 on disk give totalSize 5,
        /// totalMediaSize 120 and _allFileSize 105.
        /// </summary>
        private void StartTransfer()
        {
            List<string> checkFiles = new List<string>();
            List<Model.Publish.MediaFileInfo> mediafileInfos = new List<Model.Publish.MediaFileInfo>();
            // The solution takes the program name now, and its Identifier comes from the planlist
            // MD5 in the loop.
            Model.Publish.BaseSolutionDiscription playSolution = new Model.Publish.BaseSolutionDiscription { Name = _programName };
            List<Model.Publish.FileDetailInfo> fontList = new List<Model.Publish.FileDetailInfo>();

            long totalMediaSize = 0;
            long totalSize = 0;

            foreach (Model.Publish.FileDetailInfo item in _fileList)
            {
                if (item.FileType == Model.Publish.Enum.FileType.Planlist)
                {
                    // With several planlists, the last one's MD5 is the identifier.
                    playSolution.Identifier = item.FileInfo.MD5;
                    totalSize += item.FileInfo.FileSize;
                }
                else if (item.FileType == Model.Publish.Enum.FileType.Media)
                {
                    string fileMd5Suffixes = item.FileInfo.Md5Suffixes;
                    long mediaSize = GetTranscodedMediaFileSize(item.FileInfo);
                    // Media are only announced by their MD5 suffix name. The terminal answers with
                    // the ones it lacks.
                    checkFiles.Add(fileMd5Suffixes);
                    mediafileInfos.Add(new Model.Publish.MediaFileInfo { Name = fileMd5Suffixes, Size = mediaSize });
                    totalMediaSize += mediaSize;
                }
                else if (item.FileType == Model.Publish.Enum.FileType.ProgramThumbnailPic)
                {
                    // Only the first thumbnail name is kept. Later thumbnails still count in the
                    // sizes and are still uploaded under their own names.
                    if (string.IsNullOrWhiteSpace(_programThumbnailPicName) == true)
                    {
                        _programThumbnailPicName = item.FileInfo.Name;
                    }
                    totalSize += item.FileInfo.FileSize;
                }
                else if (item.FileType == Model.Publish.Enum.FileType.Font)
                {
                    fontList.Add(item);
                    totalSize += item.FileInfo.FileSize;
                }

                _allFileSize += item.FileInfo.FileSize;
            }

            //准备发布
            Model.Publish.PreloadInformation preloadInformation = new Model.Publish.PreloadInformation(Environment.MachineName, _storageDeviceType, _solutionType, playSolution, true);
            Model.Publish.StartTransferRequestData startTransferRequestData = new Model.Publish.StartTransferRequestData
            {
                deviceIdentifier = preloadInformation.Identifier,
                totalSize = totalSize,
                totalMediaSize = totalMediaSize,
                judgeForDevice = true,
                type = preloadInformation.Type,
                local = preloadInformation.Local,
                source = (int)preloadInformation.AssignedStorage,
                checkFiles = checkFiles,
                mediafileInfos = mediafileInfos,
            };
            startTransferRequestData.solutions.name = preloadInformation.PlaySolution.Name;
            startTransferRequestData.solutions.identifier = preloadInformation.PlaySolution.Identifier;

            // Cancellation is checked once before the network call. CheckIsCancel itself reports
            // code 2, so only a log line is added here.
            if (CheckIsCancel() == true)
            {
                NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，取消发布");
                return;
            }
            NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，StartTransfer Start");

            // Not awaited; the result is handled in the continuation inside the retry method.
            RetryStartTransferAsync(startTransferRequestData, fontList);
        }

        /// <summary>
        /// Retries a failed start up to three times, 15 seconds apart, so a failing start can take
        /// four attempts and 45 seconds of waiting. Code 72 is excluded from the retry predicate,
        /// so it goes straight to CheckStartTransferResult. When the retries run out on a failed
        /// result, that last result is passed on rather than thrown.
        /// </summary>
        private void RetryStartTransferAsync(Core.Device.Model.Publish.StartTransferRequestData startTransferRequestData, List<Model.Publish.FileDetailInfo> fontList)
        {
            Policy.Handle<Exception>().OrResult<ResultData<Device.Model.Publish.StartTransferResponseData>>(r => !r.IsSuccess && r.Code != 72)
                  .WaitAndRetryAsync(3, _ => TimeSpan.FromSeconds(3 * 5), (outcome, delay, retryCount, context) =>
                  {
                      NLogHelper.LogInfo(LogModuleType.Publish, DeviceModel.Sn + $" 第 {retryCount} 次重试，间隔 {delay.TotalSeconds}秒，错误：{outcome.Result.Message}");
                  })
                  .ExecuteAsync(async () =>
                  {
                      // The gateway call is callback based. The TaskCompletionSource makes it an
                      // awaitable task, so Polly can judge its result.
                      TaskCompletionSource<ResultData<Device.Model.Publish.StartTransferResponseData>> tcs = new TaskCompletionSource<ResultData<Device.Model.Publish.StartTransferResponseData>>();
                      GatewayProtocol.Instance.PutAsync<Device.Model.Publish.StartTransferResponseData>((result) => tcs.SetResult(result), DeviceModel, "/terminal/core/v1/play/transfer/start", null, startTransferRequestData);
                      return await tcs.Task;
                  }).ContinueWith(t =>
                  {
                      // t.Result rethrows a fault of the retried call, wrapped in
                      // AggregateException. The catch turns that, or any exception from the
                      // handling that follows, into code 3.
                      try
                      {
                          CheckStartTransferResult(t.Result, fontList);
                      }
                      catch (Exception ex)
                      {
                          NLogHelper.LogError(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，StartTransfer Error: " + ex.Message, ex);
                          OnRequestCallback(3, ResourceDictionaryManager.GetResource("Publish_Error"));
                          PublishLanHelper.Instance.AddData("Publish_Error");
                      }
                  });
        }
        /// <summary>
        /// Only a successful start stores the response that later steps read (appliedInfos,
        /// checkFiles, directoryInfos, MediaInfo). Every failure maps to code 3, with a message
        /// chosen by code: -1004 timeout, 72 pure-symbols name, anything else general error.
        /// </summary>
        private void CheckStartTransferResult(Core.Device.Model.Protocol.ResultData<Core.Device.Model.Publish.StartTransferResponseData> startTransferResult, List<Model.Publish.FileDetailInfo> fontList)
        {
            NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，StartTransfer End: " + startTransferResult.Message);

            if (startTransferResult.IsSuccess)
            {
                _startTransferResponseData = startTransferResult.Data;
                StartTransferSuccess(fontList);
            }
            else
            {
                if (startTransferResult.Code == -1004)
                {
                    OnRequestCallback(3, ResourceDictionaryManager.GetResource("Publish_TimeOut"));
                    PublishLanHelper.Instance.AddData("Publish_TimeOut");
                }
                else if (startTransferResult.Code == 72)
                {
                    OnRequestCallback(3, ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"));
                    PublishLanHelper.Instance.AddData("PureSymbolsNotAllowed");
                }
                else
                {
                    OnRequestCallback(3, ResourceDictionaryManager.GetResource("Publish_Error"));
                    PublishLanHelper.Instance.AddData("Publish_Error");
                }
                NLogHelper.LogError($"{DeviceModel.Sn} StartTransfer {startTransferResult.Code} {startTransferResult.OriginalData}");
            }
        }
        /// <summary>
        /// A refused transfer, or no folder with room, is reported as no space with code 7. When
        /// fonts are present, two gateway queries run before the first upload; otherwise uploading
        /// starts at once.
        /// </summary>
        private void StartTransferSuccess(List<Model.Publish.FileDetailInfo> fontList)
        {
            if (CheckStartResData() == false)
            {
                OnRequestCallback(7, ResourceDictionaryManager.GetResource("Publish_NoSpace"));
                PublishLanHelper.Instance.AddData("Publish_NoSpace");
                return;
            }

            NLogHelper.LogDebug(LogModuleType.Publish, $"{DeviceModel.Sn} 节目发布，fontList.Count:{fontList.Count}");
            if (fontList.Count > 0)
            {
                CheckFontFile();
            }
            else
            {
                TransferNextFile();
            }
        }

        /// <summary>
        /// Fonts the terminal reports. IsSupportFont compares them by name and size to skip fonts
        /// the terminal already has.
        /// </summary>
        private List<Brireria.Core.Device.Model.Publish.FontItem> _supportFonts = new List<Brireria.Core.Device.Model.Publish.FontItem>();
        /// <summary>
        /// Each failure here falls through to TransferNextFile, so a font query never stops the
        /// publish. Because the list was cleared, no font then counts as already present.
        /// </summary>
        private void CheckFontFile()
        {
            _supportFonts.Clear();
            GatewayProtocol.Instance.GetAsync<Brireria.Core.Device.Model.Publish.FontData>((gatewayProtocolResultData) =>
             {
                 if (gatewayProtocolResultData.IsSuccess == true)
                 {
                     var config = gatewayProtocolResultData.Data;
                     if (config != null)
                     {
                         _supportFonts = config.SupportFonts;
                         //获取文件路径
                         CheckFontPath();
                         return;
                     }
                 }
                 NLogHelper.LogError($"{DeviceModel.Sn} GetSupportFonts {gatewayProtocolResultData.Code} {gatewayProtocolResultData.OriginalData}");
                 TransferNextFile();
             }, DeviceModel, @"/terminal/core/v1/font/support");
        }

        /// <summary>
        /// Sets _uploadFontPath from the terminal. On any failure, the path keeps its current
        /// value, and TransferFont skips fonts while it is blank.
        /// </summary>
        private void CheckFontPath()
        {
            GatewayProtocol.Instance.GetAsync<Brireria.Core.Device.Model.Publish.FontPathData>((gatewayProtocolResultData) =>
            {
                if (gatewayProtocolResultData.IsSuccess == true)
                {
                    var config = gatewayProtocolResultData.Data;
                    if (config != null)
                    {
                        _uploadFontPath = config.FontPath ?? string.Empty;
                        TransferNextFile();
                        return;
                    }
                }
                NLogHelper.LogError($"{DeviceModel.Sn} GetSupportFonts {gatewayProtocolResultData.Code} {gatewayProtocolResultData.OriginalData}");
                TransferNextFile();

            }, DeviceModel, @"/terminal/core/v1/font/path");
        }

        /// <summary>
        /// Returns false when the terminal refuses the transfer. Otherwise it prunes the media the
        /// terminal already holds from _fileList and _allFileSize. It picks a media folder only
        /// when the response lists directories; with no list it returns true, and _mediaFtpPath
        /// keeps its current value.
        /// </summary>
        private bool CheckStartResData()
        {
            if (_startTransferResponseData.canTranster == false)
            {
                return false;
            }

            //删除服务端已发布文件
            List<Model.Publish.FileDetailInfo> notDownloadedFileList = _fileList.Where(x => x.FileType == Model.Publish.Enum.FileType.Media).ToList();
            if (notDownloadedFileList.Count > 0)
            {
                if (_startTransferResponseData.checkFiles != null && _startTransferResponseData.checkFiles.Count > 0)
                {
                    // Example: media with suffix names a.mp4 and b.mp4, and the terminal answers
                    // [b.mp4]. a.mp4 stays in this list and is removed from _fileList below, while
                    // b.mp4 stays in _fileList to be sent.
                    notDownloadedFileList = notDownloadedFileList.Where(file => !_startTransferResponseData.checkFiles.Contains(file.FileInfo.Md5Suffixes)).ToList();//删除服务端已有文件
                }
                // checkFiles lists the media the terminal lacks. Remove is called inside the Where,
                // so each media file it did not list (it has it already) is taken out of _fileList
                // here, and all of them when the list is empty. The bytes of the removed files are
                // then subtracted from the total used for the disk check and for progress.
                List<Model.Publish.FileDetailInfo> removeFileList = notDownloadedFileList.Where(item => _fileList.Remove(item)).ToList();//与程序合并，删除下载文件
                _allFileSize -= removeFileList.Sum(item => item.FileInfo.FileSize);//总文件量  -= 下载文件量
            }

            if (_startTransferResponseData.directoryInfos != null)
            {
                return CheckTheDiskSize();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Picks the media folder in a fixed order: first a MediaInfo upload URL, then, for
        /// AUTO_RECOVERY, the response's uploadMediaUrl; neither is checked against free space.
        /// Otherwise the first LOCAL directory with room wins, and then the first other directory.
        /// Any stops at the first CheckSize that returns true, and CheckSize sets _mediaFtpPath as
        /// a side effect.
        /// </summary>
        private bool CheckTheDiskSize()
        {
            // Cleared first, so a blank path after the directory scans means no directory had
            // room.
            _mediaFtpPath = string.Empty;
            //百兆
            if (_startTransferResponseData.MediaInfo != null && string.IsNullOrEmpty(_startTransferResponseData.MediaInfo.uploadMediaUrl) == false)
            {
                NLogHelper.LogInfo(LogModuleType.Publish, "百兆新增,素材路径" + _startTransferResponseData.MediaInfo.uploadMediaUrl + "类型:" + _startTransferResponseData.MediaInfo.type);
                _mediaFtpPath = _startTransferResponseData.MediaInfo.uploadMediaUrl;
                return true;
            }

            NLogHelper.LogDebug(LogModuleType.Publish, "百兆新增,获取素材路径,结构为空走旧逻辑");
            //内置
            if (_solutionType == Model.Publish.Enum.SolutionType.AUTO_RECOVERY)
            {
                // Returns true even when this URL is blank; a media upload then ends with code 7
                // in TransferFile.
                _mediaFtpPath = _startTransferResponseData.uploadMediaUrl;
                return true;
            }
            //外部
            _startTransferResponseData.directoryInfos.Where(x => x.type == Model.Publish.Enum.DirectoryInfoType.LOCAL).ToList().Any((diskitem) => CheckSize(diskitem));
            if (string.IsNullOrWhiteSpace(_mediaFtpPath) == true)
            {
                _startTransferResponseData.directoryInfos.Where(x => x.type != Model.Publish.Enum.DirectoryInfoType.LOCAL).ToList().Any((diskitem) => CheckSize(diskitem));
            }
            if (string.IsNullOrWhiteSpace(_mediaFtpPath) == true)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Requires strictly more free space than _allFileSize, which is the whole remaining
        /// publish and not just its media. The chosen URL gets a trailing '/', and EXTERNAL ones
        /// also get the 'mnt/' prefix. Example: directoryUrl 'usb1' of an EXTERNAL disk becomes
        /// 'mnt/usb1/'.
        /// </summary>
        private bool CheckSize(Model.Publish.DirectoryInfo diskitem)
        {
            if (diskitem.ActuallyAvailableSize > _allFileSize)
            {
                if (diskitem.directoryUrl.EndsWith('/') == false)
                {
                    _mediaFtpPath = diskitem.directoryUrl + @"/";
                }
                else
                {
                    _mediaFtpPath = diskitem.directoryUrl;
                }
                if (diskitem.type == Model.Publish.Enum.DirectoryInfoType.EXTERNAL)
                {
                    _mediaFtpPath = @"mnt/" + _mediaFtpPath;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the gateway's ErrorStr with a localized text for known error types. For -10 to
        /// -12, -14, -17 to -19 and any unlisted value, ErrorStr is left as the gateway sent it.
        /// </summary>
        private static void UpTransEndErrorInfo(Model.Publish.EndTransferResponseData errorInfo)
        {
            switch (errorInfo.ErrorType)
            {
                case -1:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo1"); break;
                case -2:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo2"); break;
                case -3:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo3"); break;
                case -4:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo4"); break;
                case -5:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo5"); break;
                case -6:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo6"); break;
                case -7:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo7"); break;
                case -8:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo8"); break;
                case -9:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo9"); break;
                case -10:
                case -11:
                case -12:
                    break;
                case -13:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo13"); break;
                case -14:
                    break;
                case -15:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo15"); break;
                case -16:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo16"); break;
                case -17:
                case -18:
                case -19:
                    break;
                case -20:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo20"); break;
                case -21:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo21"); break;
                case -22:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo22"); break;
                case -23:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo23"); break;
                case -24:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo24"); break;
                case -25:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo25"); break;
                case -26:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo26"); break;
                case 512:
                    errorInfo.ErrorStr = ResourceDictionaryManager.GetResource("PlayErrorInfo512"); break;
            }
        }
        /// <summary>
        /// Runs once, after the last file. It confirms the applied solution, with planlist and
        /// thumbnail URLs built from appliedInfos.uploadUrl, and passes a 120-second TimeSpan to
        /// the call.
        /// </summary>
        private void EndTransfer()
        {
            Model.Publish.EndTransferRequestData endTransferRequest = new Model.Publish.EndTransferRequestData();

            Model.Publish.TransferSolutionlData confirmedInfos = new Model.Publish.TransferSolutionlData
            {
                identifier = _startTransferResponseData.appliedInfos.identifier,
                name = _startTransferResponseData.appliedInfos.name,
                planListUrl = _startTransferResponseData.appliedInfos.uploadUrl + "/planlist.json",
                thumbnailUrl = _startTransferResponseData.appliedInfos.uploadUrl + "/" + _programThumbnailPicName,
                type = _solutionType,
                programBaseInfo = _programInfoData
            };

            endTransferRequest.playImmediately = _playImmediately;
            endTransferRequest.confirmedInfos = confirmedInfos;

            NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，EndTransfer Start");

            GatewayProtocol.Instance.PutAsync<Model.Publish.EndTransferResponseData>((gatewayProtocolResultData) =>
            {
                const LogModuleType logModule = LogModuleType.Publish;

                NLogHelper.LogDebug(
                    logModule,
                    $"{DeviceModel.Sn} 节目发布，EndTransfer End:{gatewayProtocolResultData.Message} " +
                    $"IsSuccess={gatewayProtocolResultData.IsSuccess} Code={gatewayProtocolResultData.Code} " +
                    $"playImmediately={_playImmediately} confirmedIdentifier={confirmedInfos.identifier} " +
                    $"errorType={gatewayProtocolResultData.Data?.ErrorType ?? -999}");

                // A transport success can still carry a terminal error. A non-zero ErrorType gives
                // code 10 with its mapped text, while missing Data counts as success.
                if (gatewayProtocolResultData.IsSuccess == true)
                {
                    if (gatewayProtocolResultData.Data != null && gatewayProtocolResultData.Data.ErrorType != 0)
                    {
                        NLogHelper.LogWarn(
                            logModule,
                            $"{DeviceModel.Sn} 节目发布 EndTransfer 网关返回异常 ErrorType={gatewayProtocolResultData.Data.ErrorType} " +
                            $"errorStr={gatewayProtocolResultData.Data.ErrorStr} playImmediately={_playImmediately} confirmedIdentifier={confirmedInfos.identifier}");

                        UpTransEndErrorInfo(gatewayProtocolResultData.Data);
                        OnRequestCallback(10, gatewayProtocolResultData.Data.ErrorStr);
                    }
                    else
                    {
                        NLogHelper.LogInfo(
                            logModule,
                            $"{DeviceModel.Sn} 节目发布 EndTransfer 结束回执成功，将回传 SUCCESS " +
                            $"playImmediately={_playImmediately} confirmedIdentifier={confirmedInfos.identifier}");

                        OnRequestCallback(0, "");
                    }
                }
                else
                {
                    // Transport failures give code 4, told apart only for the -1004 timeout.
                    if (gatewayProtocolResultData.Code == -1004)
                    {
                        NLogHelper.LogWarn(
                            logModule,
                            $"{DeviceModel.Sn} 节目发布 EndTransfer 失败：超时 " +
                            $"playImmediately={_playImmediately} confirmedIdentifier={confirmedInfos.identifier} OriginalData={gatewayProtocolResultData.OriginalData}");

                        OnRequestCallback(4, ResourceDictionaryManager.GetResource("Publish_TimeOut"));
                        PublishLanHelper.Instance.AddData("Publish_TimeOut");
                    }
                    else
                    {
                        NLogHelper.LogWarn(
                            logModule,
                            $"{DeviceModel.Sn} 节目发布 EndTransfer 失败：其他错误 " +
                            $"playImmediately={_playImmediately} confirmedIdentifier={confirmedInfos.identifier} " +
                            $"Code={gatewayProtocolResultData.Code} OriginalData={gatewayProtocolResultData.OriginalData}");

                        OnRequestCallback(4, ResourceDictionaryManager.GetResource("Publish_Error"));
                        PublishLanHelper.Instance.AddData("Publish_Error");
                    }

                    NLogHelper.LogError($"{DeviceModel.Sn} EndTransfer {gatewayProtocolResultData.Code} {gatewayProtocolResultData.OriginalData}");
                }

            }, DeviceModel, "/terminal/core/v1/play/transfer/end", null, endTransferRequest, TimeSpan.FromMilliseconds(1000 * 120));
        }

        /// <summary>
        /// Drives the upload loop. Each success path of an upload increments _curFileIndex and
        /// calls back here, so files go strictly one after another, and only running past the last
        /// index calls EndTransfer. A failure reports a code and stops without calling back.
        /// </summary>
        private void TransferNextFile()
        {
            if (CheckIsCancel() == true)
            {
                return;
            }

            if (_curFileIndex < _fileList.Count)
            {
                Model.Publish.FileDetailInfo curFile = this._fileList[_curFileIndex];
                string extension = Path.GetExtension(curFile.FileInfo.Path);
                string key = curFile.FileInfo.MD5;
                if (string.IsNullOrWhiteSpace(key) == true)
                {
                    // A missing MD5 is computed from the local file and stored back on the
                    // FileInfo.
                    curFile.FileInfo.MD5 = Brireria.Base.Utils.Helper.FileManager.GetMD5WithFilePath(curFile.FileInfo.Path, false) ?? "";
                    key = curFile.FileInfo.MD5;
                }

                if (string.IsNullOrWhiteSpace(key) == true)
                {
                    OnRequestCallback(5, ResourceDictionaryManager.GetResource("Publish_ProgramCheckError"));
                    PublishLanHelper.Instance.AddData("Publish_ProgramCheckError");
                    NLogHelper.LogError($"{DeviceModel.Sn} TransferNextFile {curFile.FileInfo.Path} {curFile.FileInfo.MD5} error ");
                    return;
                }

                // The remote name is the MD5 plus the local extension, unless the MD5 already has
                // a dot: MD5 'abc' for 'clip.mp4' gives 'abc.mp4'. Only media uploads use this
                // name.
                if (key.Contains('.') == false)
                {
                    key = key + extension;
                }
                TransferFile(curFile, key);
            }
            else
            {
                EndTransfer();
            }
        }

        /// <summary>
        /// Returns true when the terminal lists a font with the same name and either no size or a
        /// size within 50 of the local FileSize; true makes TransferFont skip the upload. Example:
        /// local 10000 against terminal 10040 gives true, and against 10060 gives false.
        /// </summary>
        private bool IsSupportFont(Model.Publish.FileDetailInfo curFile)
        {
            var font = _supportFonts.FirstOrDefault(x => x.FontName == curFile.FileInfo.Name);
            if (font != null)
            {
                if (font.Size.HasValue)
                {
                    //本地大小和终端大小误差小于50k
                    if (Math.Abs(curFile.FileInfo.FileSize - font.Size.Value) > 50)
                    {
                        NLogHelper.LogInfo(LogModuleType.Publish, $"终端与本地字体大小不一致");
                        return false;
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Publish, $"终端与本地字体大小一致");
                        return true;
                    }
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Publish, $"未返回终端大小");
                    return true;
                }
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Publish, $"终端无字体");
            }

            return false;
        }

        /// <summary>
        /// Font handling never fails the publish. A missing font folder, a missing local file, a
        /// font the terminal already has and an upload error all just move on to the next file.
        /// </summary>
        private void TransferFont(Model.Publish.FileDetailInfo? curFile)
        {
            if (CheckIsCancel() == true)
            {
                return;
            }
            //没有字体路径，没有文件，文件不存在
            if (string.IsNullOrWhiteSpace(_uploadFontPath) ||
                string.IsNullOrWhiteSpace(curFile?.FileInfo?.Path) ||
                Brireria.Base.Uitls.FileHelper.IsExistFile(curFile.FileInfo.Path) == false ||
                IsSupportFont(curFile) == true
            )
            {
                _curFileIndex++;
                TransferNextFile();
                return;
            }

            // The progress lambda treats the reported value as a running total, and
            // transferredTemp turns it into deltas for CalculateProgress. Example: totals 400 then
            // 1000 add 400 and then 600.
            long transferredTemp = 0;
            string romatePath = this._uploadFontPath + "/" + Path.GetFileName(curFile.FileInfo.Path);
            GatewayProtocol.Instance.UploadAsync((data) =>
             {
                 if (data.IsSuccess == true)
                 {
                     UpdateFontInfo(curFile, romatePath);
                 }
                 else
                 {
                     _curFileIndex++;
                     TransferNextFile();
                 }
             }, DeviceModel, "/terminal/tools/v1/file/uploadUseBinary", curFile.FileInfo.Path, romatePath, (transerfered, total) =>
             {
                 CalculateProgress(transerfered - transferredTemp);
                 transferredTemp = transerfered;
             }, null, _publishCt);
        }

        /// <summary>
        /// Registers the uploaded file with the terminal under the font's Name and its remote file
        /// name. Either answer moves on to the next file.
        /// </summary>
        private void UpdateFontInfo(Model.Publish.FileDetailInfo curFile, string romatePath)
        {
            Brireria.Core.Device.Model.Publish.FontUpdateModel fileModel = new Brireria.Core.Device.Model.Publish.FontUpdateModel([new Brireria.Core.Device.Model.Publish.FontUpdateItem(curFile.FileInfo.Name, Path.GetFileName(romatePath))], true);
            GatewayProtocol.Instance.PutAsync<string>((result) =>
            {
                // A failed font update does not end the publish; the remaining files are still
                // sent.
                if (result.IsSuccess == true)
                {
                    _curFileIndex++;
                    TransferNextFile();
                }
                else
                {
                    _curFileIndex++;
                    TransferNextFile();
                }
            }, DeviceModel, "/terminal/core/v1/update/font", null, fileModel);
        }

        /// <summary>
        /// Chooses the remote path by file type. Media go to _mediaFtpPath under the MD5-based
        /// name, planlist and play-solution files go to appliedInfos.uploadUrl under their local
        /// file name, thumbnails go there under FileInfo.Name, and fonts go through TransferFont.
        /// Any other type stops the publish with code 5.
        /// </summary>
        private void TransferFile(Model.Publish.FileDetailInfo curFile, string fileName)
        {
            if (curFile.FileType == Model.Publish.Enum.FileType.Media)
            {
                if (string.IsNullOrWhiteSpace(_mediaFtpPath) == false)
                {
                    // A path set by CheckSize ends in '/', so Path.Combine adds no separator:
                    // 'mnt/usb1/' and 'abc.mp4' give 'mnt/usb1/abc.mp4'.
                    TransferFile(curFile.FileInfo.Path, Path.Combine(_mediaFtpPath, fileName));
                }
                else
                {
                    NLogHelper.LogError(DeviceModel.Sn + " " + curFile.FileInfo.Path + " _mediaFtpPath error");
                    OnRequestCallback(7, ResourceDictionaryManager.GetResource("Publish_NoSpace"));
                    PublishLanHelper.Instance.AddData("Publish_NoSpace");
                }
            }
            else if (curFile.FileType == Model.Publish.Enum.FileType.PlaySolution || curFile.FileType == Model.Publish.Enum.FileType.Planlist)
            {
                TransferFile(curFile.FileInfo.Path, Path.Combine(_startTransferResponseData.appliedInfos.uploadUrl, Path.GetFileName(curFile.FileInfo.Path)));
            }
            else if (curFile.FileType == Model.Publish.Enum.FileType.ProgramThumbnailPic)
            {
                TransferFile(curFile.FileInfo.Path, Path.Combine(_startTransferResponseData.appliedInfos.uploadUrl, curFile.FileInfo.Name));
            }
            else if (curFile.FileType == Model.Publish.Enum.FileType.Font)
            {
                TransferFont(curFile);
            }
            else
            {
                NLogHelper.LogError(DeviceModel.Sn + " " + curFile.FileInfo.Path + " TransferFile else");
                OnRequestCallback(5, ResourceDictionaryManager.GetResource("Publish_ProgramCheckError"));
                PublishLanHelper.Instance.AddData("Publish_ProgramCheckError");
            }
        }

        /// <summary>
        /// Cancellation is checked before each upload, and the upload itself also receives
        /// _publishCt.
        /// </summary>
        private void TransferFile(string localPath, string romatePath)
        {
            NLogHelper.LogDebug(LogModuleType.Publish, $"{DeviceModel.Sn} 节目发布，TransferFile Start:下发文件 {localPath} 到 {romatePath} 开始");
            if (CheckIsCancel() == true)
            {
                return;
            }
            RetryTransferFile(localPath, romatePath, TransferFileResult, CalculateProgress, _publishCt);
        }
        /// <summary>
        /// A -1004 failure after cancellation is left alone, because CheckIsCancel has just
        /// reported code 2. Any other failure ends the publish with code 6.
        /// </summary>
        private void TransferFileResult(ResultData<GatewayFilePath> resultData)
        {
            NLogHelper.LogDebug(LogModuleType.Publish, DeviceModel.Sn + " 节目发布，UploadAsync:" + resultData.Message);
            if (resultData.IsSuccess)
            {
                _curFileIndex++;
                this.TransferNextFile();
            }
            else
            {
                if (resultData.Code == -1004 && CheckIsCancel() == true)
                {
                    return;
                }
                OnRequestCallback(6, ResourceDictionaryManager.GetResource("Publish_Error"));
                PublishLanHelper.Instance.AddData("Publish_Error");
            }
        }
        /// <summary>
        /// Adds a byte delta and reports whole percents of _allFileSize, but only when the percent
        /// rises by at least one. Example: with _allFileSize 2000 and deltas 15 then 10,
        /// 15*100/2000 is 0, so nothing is sent; then 25*100/2000 is 1, so 1 is sent.
        /// </summary>
        private void CalculateProgress(long transerfered)
        {
            _transferred += transerfered;

            int target = (int)(_transferred * 100 / _allFileSize);
            if (target - _progress >= 1)
            {
                _progress = target;
                _progressCallback?.Invoke(CustomTaskStatus.Running, _progress);
            }
        }

        /// <summary>
        /// Bytes counted so far in this publish; _progress holds the last percent sent.
        /// </summary>
        private long _transferred = 0;
        private double _progress = 0;
        private Core.Device.Model.Publish.StartTransferResponseData _startTransferResponseData = default;

        /// <summary>
        /// When cancelled, this method itself sends code 2 and the LAN record, so callers only need
        /// to return.
        /// </summary>
        private bool CheckIsCancel()
        {
            bool isCancel = _publishCt == default ? false : _publishCt.IsCancellationRequested;
            if (isCancel == true)
            {
                OnRequestCallback(2, ResourceDictionaryManager.GetResource("TaskCenter_Failed_PublishCancel"));
                PublishLanHelper.Instance.AddData("TaskCenter_Failed_PublishCancel");
            }
            return isCancel;
        }

        /// <summary>
        /// Terminal folder for fonts, set by CheckFontPath. Publish does not reset it, and fonts
        /// are skipped while it is blank.
        /// </summary>
        private string _uploadFontPath = "";
    }
}
