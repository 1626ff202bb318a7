/*
 * Tracks one program import from a device as a bindable object. Progress, Status and FailCode
 * raise change notifications through SetProperty, and Status and FailCode are also mirrored as
 * integers onto the attached PlayListData. The identifying fields are set once, at construction.
 */
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.ProgramImport.Common;
using System;

namespace Brireria.Core.ProgramImport.Model
{
    public class ProgramImportFromDeviceTask : ViewModelBase
    {
        private ProgramImportFromDeviceTaskStatus _status = ProgramImportFromDeviceTaskStatus.Wait;
        private int _progress;
        private ProgramImportFromDeviceFailCode _failCode;

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public ProgramImportFromDeviceTaskStatus Status
        {
            get => _status;
            set
            {
                // The integer mirror runs after every set, whatever SetProperty does, and is
                // skipped only when ProgramListData is null; FailCode follows the same pattern.
                SetProperty(ref _status, value);
                if (ProgramListData != null)
                {
                    ProgramListData.ImportTaskStatus = (int)value;
                }
            }
        }

        public ProgramImportFromDeviceFailCode FailCode
        {
            get => _failCode;
            set
            {
                SetProperty(ref _failCode, value);
                if (ProgramListData != null)
                {
                    ProgramListData.ImportTaskFailCode = (int)value;
                }
            }
        }

        /// <summary>
        /// 开启一次任务的 Id , 查容器需要
        /// </summary>
        public string TaskId { get;  init; }

        /// <summary>
        /// 节目来自的设备 Sn
        /// </summary>
        public string DeviceSn { get;  init; }


        /// <summary>
        /// playlist任务列表项数据
        /// </summary>
        public PlayListData ProgramListData { get; init; }

        /// <summary>
        /// 节目 Id
        /// </summary>
        public string ProgramId { get; init; }


        public ProgramImportFromDeviceTask(string deviceSn, string taskId,
            PlayListData programListData, string programId, ProgramImportFromDeviceTaskStatus status = ProgramImportFromDeviceTaskStatus.Wait,
            ProgramImportFromDeviceFailCode failCode = ProgramImportFromDeviceFailCode.None)
        {
            DeviceSn = deviceSn;
            TaskId = taskId;
            ProgramListData = programListData;
            ProgramId = programId;
            // The constructor writes the backing fields directly, so no notification fires and the
            // initial status and fail code are not copied onto ProgramListData.
            _status = status;
            _failCode = failCode;
        }

        public void Reset()
        {
            // Reset goes through the setters, so listeners are notified and Wait and None are
            // written back onto ProgramListData; Progress is never mirrored.
            this.Status = ProgramImportFromDeviceTaskStatus.Wait;
            this.FailCode = ProgramImportFromDeviceFailCode.None;
            this.Progress = 0;
        }
    }
}
