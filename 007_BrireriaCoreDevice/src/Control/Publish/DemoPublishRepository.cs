/*
 * Simulates a program publish for a virtual device without sending anything to hardware. It
 * records program details in an in-memory store keyed by the device serial number, groups the
 * supplied files into a programFiles structure, broadcasts a success message and reports code 0.
 * Publish is the only entry point: it stores the callbacks and file list in fields, picks a branch
 * by the request's runtime type, then walks the sorted file list. A successful run ends in
 * OnRequestCallback, while an unrecognised request reports -1 directly.
 */
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using Brireria.Base.Log;
using Base.MessageCenter;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Device.Program;

namespace brireria.Core.Device.Control.Publish
{
    /// <summary>
    /// Serves as the IPublishRepository for virtual devices; its fields are overwritten by each
    /// Publish call, so overlapping calls on one instance share them.
    /// </summary>
    public class DemoPublishRepository : BaseRepository, IPublishRepository
    {
        public DemoPublishRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        private bool _isPublishing = false;
        private CancellationToken _publishCt;
        private List<FileDetailInfo> _fileList = new List<FileDetailInfo>();
        private long _allFileSize;
        private int _curFileIndex;
        private SolutionType _solutionType;
        private programInfoData _programInfoData;
        private StorageDeviceType _storageDeviceType;
        private string _mediaFtpPath = string.Empty;
        RequestCallback _requestCallback;
        ProgressCallback _progressCallback;
        private string _programThumbnailPicPath = string.Empty;
        private string _programName = string.Empty;

        /// <summary>
        /// Clears _isPublishing first so the callback sees the repository idle, then wraps code and
        /// message in a ResultData for the callback stored by Publish; a null callback is skipped.
        /// </summary>
        private void OnRequestCallback(int code, string message = "")
        {
            _isPublishing = false;
            _requestCallback?.Invoke(ResultData<string>.Create(code, message));
        }

        /// <summary>
        /// 执行发布
        /// </summary>
        /// <param name="fileDetailInfos"></param>
        public void Publish(ProgressCallback progressCallback, RequestCallback requestCallback, List<FileDetailInfo> fileDetailInfos, BasePublishRequest basePublishRequest, CancellationTokenSource cancellationTokenSource = null)
        {
            // Keeps the caller's list itself, not a copy, so the Sort further down also reorders
            // _fileList and the loop sees the sorted order.
            _fileList = fileDetailInfos;
            // The first entry of type ProgramThumbnailPic supplies the path; a null list, no such
            // entry, or a null FileInfo leaves it empty.
            _programThumbnailPicPath = fileDetailInfos?.FirstOrDefault(f => f.FileType == FileType.ProgramThumbnailPic)?.FileInfo?.Path ?? string.Empty;
            _progressCallback = progressCallback;
            _requestCallback = requestCallback;
            // Stays empty unless the PublishRequest branch fills it, so a full JtPublishRequest
            // publish records a ProgramInfo with default base info.
            ProgramBaseInfo programBaseInfo = new ProgramBaseInfo();
            BaseSolutionDiscription solutionDiscription = new BaseSolutionDiscription();
            // A PublishRequest whose ProgramInfoData is null matches neither branch and ends in
            // the error path.
            if (basePublishRequest is PublishRequest publishRequest && publishRequest.ProgramInfoData != null)
            {
                _programName = publishRequest.ProgramName;
                _programInfoData = publishRequest.ProgramInfoData;
                _solutionType = publishRequest.SolutionType;
                _storageDeviceType = publishRequest.StorageDeviceType;

                //全自研，添加节目到内存DB中
                programBaseInfo = new ProgramBaseInfo()
                {
                    uuid = publishRequest.ProgramInfoData.uuid,
                    size = publishRequest.ProgramInfoData.size,
                    duration = publishRequest.ProgramInfoData.duration,
                    width = publishRequest.ProgramInfoData.width,
                    height = publishRequest.ProgramInfoData.height,
                    publishTime = publishRequest.ProgramInfoData.publishTime,
                    isSchedule = publishRequest.ProgramInfoData.isSchedule,
                };
                // _programThumbnailPicPath holds this publish's thumbnail path, taken from the file
                // list at the start of Publish, or is empty if the list has none.
                DemoProgramDicHelper.AddProgramInfo(this.DeviceModel.Sn, new ProgramInfo()
                {
                    identifier = publishRequest.ProgramInfoData.uuid,
                    name = _programName,
                    thumbnailUrl = _programThumbnailPicPath,
                    programBaseInfo = programBaseInfo,
                    type = "program",
                    statusCode = 1,
                    source = 1,
                    isSupportMd5Checkout = true,
                    programType = publishRequest.ProgramInfoData.isSchedule ? DeviceProgramType.schedule : DeviceProgramType.program,
                });
            }
            else if (basePublishRequest is JtPublishRequest jtPublishRequest && jtPublishRequest.Context != null)
            {
                // D3 pads to at least three digits: JtProgramId 7 gives play007lst, and 1234 gives
                // play1234lst.
                _programName = $"play{jtPublishRequest.JtProgramId.ToString("D3")}lst";
                solutionDiscription.Identifier = jtPublishRequest.JtProgramId.ToString();
                // A full publish stores the Context as the device's current program in UTF-8 bytes
                // and registers a ProgramInfo; a partial publish only records the bytes as a
                // partial update and adds no ProgramInfo.
                if (jtPublishRequest.isPartiallyPublish == false)
                {
                    //节目发布
                    DemoProgramDicHelper.AddCurrentJtProgram(this.DeviceModel.Sn, jtPublishRequest.JtProgramId, Encoding.UTF8.GetBytes(jtPublishRequest.Context));
                    DemoProgramDicHelper.AddProgramInfo(this.DeviceModel.Sn,
                        new ProgramInfo()
                        {
                            identifier = solutionDiscription.Identifier,
                            name = _programName,
                            thumbnailUrl = _programThumbnailPicPath,
                            programBaseInfo = programBaseInfo,
                            type = "program",
                            statusCode = 1,
                            source = 1,
                            isSupportMd5Checkout = true,
                            programType = DeviceProgramType.program
                        });
                }
                else
                {
                    //局部节目更新（适用自研局部更新，局部素材接口）--用于通知端上局部更新方案.
                    DemoProgramDicHelper.AddPartialUpdate(this.DeviceModel.Sn, jtPublishRequest.JtProgramId, Encoding.UTF8.GetBytes(jtPublishRequest.Context));
                }
            }
            else
            {
                // Reports -1 through the passed callback and stops before sorting; the file list
                // and callbacks have already been replaced in the fields.
                requestCallback?.Invoke(ResultData<string>.Error(-1));
                return;
            }

            solutionDiscription.Name = _programName;

            //排序文件列表(第一优先级是Planlist，第二优先级是PlaySolution，第三优先级是ProgramThumbnailPic，第四优先级是其他素材) 
            fileDetailInfos.Sort((x, y) => x.FileType.CompareTo(y.FileType));

            var programFiles = new Brireria.Core.Device.Program.Model.programFiles
            {
                playRelations = new List<ProgramFileInfo>(),
                playSolutions = new List<ProgramFileInfo>(),
                playlists = new List<ProgramFileInfo>(),
                scheduleConstraints = new List<ProgramFileInfo>()
            };
            // Each entry adds its FileSize to _allFileSize whatever its type, including files that
            // none of the branches below pick up.
            foreach (var item in _fileList)
            {
                if (item.FileType == FileType.Planlist)
                {
                    // With several Planlist entries, the last one's MD5 and name win; this
                    // replaces the identifier set from JtProgramId.
                    solutionDiscription.Identifier = item.FileInfo.MD5;
                    programFiles.planlist = item.FileInfo.Name;
                }
                else if (item.FileType == FileType.PlaySolution)
                {
                    // The branches below test the file name case-insensitively in a fixed order,
                    // and the first match wins: schedule_constraint_playlist.json lands in
                    // scheduleConstraints, not playlists. A name matching none is left out of
                    // programFiles.
                    var fileName = Path.GetFileName(item.FileInfo.Path);
                    if (fileName.Contains("schedule_constraint", StringComparison.OrdinalIgnoreCase))
                    {
                        programFiles.scheduleConstraints.Add(new ProgramFileInfo
                        {
                            fileName = fileName,
                            md5 = item.FileInfo.MD5,
                            filePath = item.FileInfo.Path
                        });
                    }
                    else if (fileName.Contains("play_solution", StringComparison.OrdinalIgnoreCase))
                    {
                        programFiles.playSolutions.Add(new ProgramFileInfo
                        {
                            fileName = fileName,
                            md5 = item.FileInfo.MD5,
                            filePath = item.FileInfo.Path
                        });
                    }
                    else if (fileName.Contains("playSolutionRelation", StringComparison.OrdinalIgnoreCase))
                    {
                        programFiles.playRelations.Add(new ProgramFileInfo
                        {
                            fileName = fileName,
                            md5 = item.FileInfo.MD5,
                            filePath = item.FileInfo.Path
                        });
                    }
                    else if (fileName.Contains("playlist", StringComparison.OrdinalIgnoreCase))
                    {
                        programFiles.playlists.Add(new ProgramFileInfo
                        {
                            fileName = fileName,
                            md5 = item.FileInfo.MD5,
                            filePath = item.FileInfo.Path
                        });
                    }
                }
                else if (item.FileType == FileType.ProgramThumbnailPic)
                {
                    // The path chosen at the start of Publish is kept; this only fills it when
                    // it is still empty.
                    if (string.IsNullOrWhiteSpace(_programThumbnailPicPath))
                    {
                        _programThumbnailPicPath = item.FileInfo.Path;
                    }
                }
                _allFileSize += item.FileInfo.FileSize;
            }

            // Broadcasts PartialUpdatePushSuccess with value 0 at DataBind priority for both
            // request types, before the success callback runs.
            MessageCenter.Instance.Publish(this, new MessageEventArgs("PartialUpdatePushSuccess", 0), DispatcherPriority.DataBind);

            // Code 0 signals success to the caller; no file is transferred on this path.
            OnRequestCallback(0);
        }
    }
}
