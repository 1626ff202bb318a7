/*
 * Serves a device's program list, counts and deletions from DemoProgramDicHelper, a store keyed by
 * the device serial number, instead of calling a real device. Every query reads the store again,
 * so deletions made through Delete, DeleteAllMedia or DeleteAllMediaNotContainPlay show up in the
 * next list or count for the same serial. Callback methods pass their result to onResult through
 * ToUiThread from BaseRepository. The detail, file and play methods return canned successes
 * without touching a device.
 */
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Program.Model;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Core.Device.Program
{
    internal class DemoDeviceProgramRepository : BaseRepository, IDeviceProgramRepository
    {
        public DemoDeviceProgramRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel) : base(deviceModel)
        {

        }

        /// <summary>
        /// Builds the list from the programType entry of paramInfo, matched exactly against the
        /// ToString of DeviceProgramType members. A missing key or an unmatched value still reports
        /// success, with an empty list and a total of 0.
        /// </summary>
        public void GetDeviceProgramList(Action<ResultData<DevicePlayListData>> onResult, Dictionary<string, string> paramInfo)
        {
            List<ProgramInfo> programInfos = new List<ProgramInfo>();

            if (paramInfo.TryGetValue("programType", out var programType))
            {
                if (programType == DeviceProgramType.all.ToString())
                {
                    // For all, the stored programs come first, then one entry per partial-update
                    // id named by the id's text. With two programs and ids 5 and 7, the total is 4
                    // and the last two names are "5" and "7".
                    var programList = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn);
                    var partialList = DemoProgramDicHelper.GetPartialUpdateIds(DeviceModel.Sn);
                    programInfos.AddRange(programList);

                    // The id list can be null, and then only the programs are returned.
                    partialList?.ForEach(x =>
                    {
                        programInfos.Add(new ProgramInfo()
                        {
                            name = x.ToString(),
                            programType = DeviceProgramType.partialUpdate
                        });
                    });
                }
                else if (programType == DeviceProgramType.program.ToString())
                {
                    // Selects by the programType field, whereas GetDeviceProgramCounts splits by
                    // programBaseInfo.isSchedule. A list and its count can therefore differ when
                    // those two fields do not agree.
                    List<ProgramInfo> programInfo = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn)
                        .Where(x => x.programType == DeviceProgramType.program)
                        .ToList();
                    programInfos.AddRange(programInfo);
                }
                else if (programType == DeviceProgramType.schedule.ToString())
                {
                    List<ProgramInfo> programInfo = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn)
                        .Where(x => x.programType == DeviceProgramType.schedule)
                        .ToList();
                    programInfos.AddRange(programInfo);
                }
                else if (programType == DeviceProgramType.partialUpdate.ToString())
                {
                    var partialList = DemoProgramDicHelper.GetPartialUpdateIds(DeviceModel.Sn);
                    partialList?.ForEach(x =>
                    {
                        programInfos.Add(new ProgramInfo()
                        {
                            name = x.ToString(),
                            programType = DeviceProgramType.partialUpdate
                        });
                    });
                }
            }

            // Total is the length of the assembled list, so it matches programInfos in every
            // branch.
            ToUiThread(onResult!, ResultData<DevicePlayListData>.Success(new DevicePlayListData()
            {
                total = programInfos.Count,
                programInfos = programInfos
            }));
        }

        public ResultData<ProgramInfoData> GetProgramDetailed(string programId)
        {
            // Wraps whatever the helper returns for programId in a success, so no failure result
            // is produced here.
            return ResultData<ProgramInfoData>.Success(DemoProgramDicHelper.GetProgramInfo(programId));
        }

        public ResultData<T> GetJsonFile<T>(string remotePath, string folder) where T : class
        {
            return ResultData<T>.Success(default);
        }

        /// <summary>
        /// Reports localPath back as the downloaded file without transferring or writing anything,
        /// and the progress callback is never called.
        /// </summary>
        public ResultData<GatewayFilePath> DownloadFile(string remotePath, string localPath, HttpProgressCallback? httpProgressCallback = null)
        {
            return ResultData<GatewayFilePath>.Success(new GatewayFilePath
            {
                Path = localPath
            });
        }

        public void Delete(SolutionListData deleteList, Action<ResultData<object>> onResult)
        {
            // Solutions are removed in one call, and partial updates are removed one id at a time.
            DemoProgramDicHelper.DeleteProgramInfo(DeviceModel.Sn, deleteList.Solutions);
            deleteList.PartialUpdates.ForEach(x => DemoProgramDicHelper.DeletePartialUpdate(DeviceModel.Sn, x));

            ToUiThread(onResult!, ResultData<object>.Success(null));

        }

        public void GetDeviceProgramCounts(Action<ResultData<ProgramCountInfo>> onResult, DeviceProgramCountRequest? request)
        {
            var allList = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn);
            // Program and schedule counts split on programBaseInfo.isSchedule. An entry whose
            // programBaseInfo is null fails both tests and is counted in neither.
            var programList = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn).Where(x => x.programBaseInfo?.isSchedule == false).ToList();
            var scheduleList = DemoProgramDicHelper.GetProgramList(DeviceModel.Sn).Where(x => x.programBaseInfo?.isSchedule ?? false).ToList();
            var partialList = DemoProgramDicHelper.GetPartialUpdateIds(DeviceModel.Sn);

            // AllCount is the number of stored programs and uses the partial-update count only
            // when the program list is null. With three programs and two partial updates it is 3,
            // not 5.
            ToUiThread(onResult!, ResultData<ProgramCountInfo>.Success(new ProgramCountInfo
            {
                AllCount = allList?.Count ?? partialList?.Count ?? 0,
                ProgramCount = programList?.Count ?? 0,
                ScheduleCount = scheduleList?.Count ?? 0,
                PartialUpdateCount = partialList?.Count ?? 0
            }));
        }

        public void DeleteAllMedia(Action<ResultData<object>> onResult)
        {
            DemoProgramDicHelper.DeleteAllProgramInfo(DeviceModel.Sn);
            DemoProgramDicHelper.DeleteAllPartialUpdate(DeviceModel.Sn);
            ToUiThread(onResult!, ResultData<object>.Success(null));
        }
        /// <summary>
        /// Leaves partial updates in place, unlike DeleteAllMedia.
        /// </summary>
        public void DeleteAllMediaNotContainPlay(Action<ResultData<object>> onResult)
        {
            DemoProgramDicHelper.DeleteAllNotPlayingProgramInfo(DeviceModel.Sn);
            ToUiThread(onResult!, ResultData<object>.Success(null));
        }

        public Task<ResultData<ProgramInfo>> PutPlaySolution()
        {
            return Task.FromResult(ResultData<ProgramInfo>.Success(new ProgramInfo()));
        }

        public Task<ResultData<ProgramInfo>> GetPlayState()
        {
            return Task.FromResult(ResultData<ProgramInfo>.Success(new ProgramInfo()));

        }

        public void CompressProgram(string identifier, string path, Action<ResultData<ProgramCompressResponse>> onResult)
        {

        }

        public void DeleteFile(string filePath, Action<ResultData<object>> onResult)
        {
        }

    }
}
