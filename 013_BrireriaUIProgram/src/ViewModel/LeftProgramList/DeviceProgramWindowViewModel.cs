/*
 * Lets the user pick a program stored on a playback device and import it as a local program.
 * Device programs are fetched 20 per page through DeviceProgramService, each raw entry is reshaped
 * into a PlayListData row, and the row is appended to DeviceProgram. A new search or a refresh
 * resets paging to page 1 and clears the list. Confirming a row creates a uniquely named local
 * copy through PlayListService and records a tracking event; on success it queues an import task
 * and invokes CreateNewProgramAction.
 */
using Base.TimingCalculations.Windows;
using System.Collections.ObjectModel;
using Brireria.Base.Log;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Program;
using Brireria.Core.ProgramImport;
using Brireria.Core.ProgramImport.Model;
using System.Windows.Input;
using brireria.Core.Device.Model.Publish;

namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    //播放盒导入节目窗口
    internal class DeviceProgramWindowViewModel : ViewModelBase
    {
        private readonly List<PlayListData> _localPlayList;
        public DeviceProgramWindowViewModel(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            RefreshDeviceProgram =
                new DelegateCommand<object>(OnRefreshDeviceProgram, _ => true);
            ConfirmCommand = new DelegateCommand<object>(OnConfirmCommand, _ => true);
            ProgramRowCheckCommand =
                new DelegateCommand<object>(OnProgramRowCheckCommand, _ => true);
            DeviceProgram = new ObservableCollection<PlayListData>();
            _localPlayList = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDatas();
            SetService();
        }

        /// <summary>
        /// Row clicks pass the clicked item; anything that is not a PlayListData is ignored and the
        /// current selection stays.
        /// </summary>
        private void OnProgramRowCheckCommand(object obj)
        {
            if (obj is PlayListData program)
            {
                SelectDeviceProgram = program;
            }
        }

        #region DeviceProgram
        private ObservableCollection<PlayListData> _deviceProgram;
        public ObservableCollection<PlayListData> DeviceProgram
        {
            get => _deviceProgram;
            set => SetProperty(ref _deviceProgram, value);
        }
        #endregion

        #region SelectDeviceProgram

        private PlayListData _selectDeviceProgram;
        public PlayListData SelectDeviceProgram
        {
            get => _selectDeviceProgram;
            // Keeps at most one row flagged IsSelected: the old row is unflagged before the new
            // one is stored and flagged, and setting null only clears the old flag.
            set
            {
                if (_selectDeviceProgram != null)
                {
                    _selectDeviceProgram.IsSelected = false;
                }
                SetProperty(ref _selectDeviceProgram, value);
                if (value != null)
                {
                    value.IsSelected = true;
                }
            }
        }
        #endregion

        #region DeviceModel
        public DeviceModel DeviceModel { get; }

        #endregion

        #region IsShowOverlay
        private bool _isShowOverlay;
        public bool IsShowOverlay
        {
            get => _isShowOverlay;
            set => SetProperty(ref _isShowOverlay, value);
        }
        #endregion

        #region ISPlay
        private bool _isPlay;

        public bool ISPlay
        {
            get => _isPlay;
            set => SetProperty(ref _isPlay, value);
        }
        #endregion

        #region SearchDeviceProgram
        /// <summary>
        /// Starts empty, so an empty search issued before any other search is skipped by the
        /// equality check in OnSearchDeviceProgram.
        /// </summary>
        private string _searchKeyword = "";
        private ICommand _searchDeviceProgram;
        public ICommand SearchDeviceProgram => _searchDeviceProgram ?? (_searchDeviceProgram = new DelegateCommand<object>(OnSearchDeviceProgram, _ => true));
        public void OnSearchDeviceProgram(object obj)
        {
            var keyword = obj?.ToString() ?? "";
            // Repeating the same keyword (null counts as "") does nothing and avoids a reload; a
            // different keyword restarts paging from page 1.
            if (_searchKeyword == keyword)
            {
                return;
            }

            _searchKeyword = keyword;
            GetDeviceProgramRefresh(keyword);
        }
        #endregion

        //请求分页列表开始数
        private int page = 1;

        //是否还有下一页
        public bool HasMoreData = false;

        /// <summary>
        /// Resets page to 1, which makes GetDeviceProgramLoadMore clear DeviceProgram, and assumes
        /// more data until the first reply says otherwise.
        /// </summary>
        private void GetDeviceProgramRefresh(string keyword = "")
        {
            page = 1;
            HasMoreData = true;

            GetDeviceProgramLoadMore(keyword);
        }

        //请求分页列表（分页）
        public bool isScrollData = false;   
        /// <summary>
        /// Requests the current page and appends its rows. Only a reply with Code 0 advances page,
        /// so a failed request can be retried for the same page; the overlay is hidden after any
        /// reply.
        /// </summary>
        public void GetDeviceProgramLoadMore(string keyword = "")
        {
            var isRefresh = page == 1;
            // Fixed query of 20 rows per page in descending order on sort type 0; the sourceList
            // values are sent unchanged.
            var formData = new Dictionary<string, string>
            {
                { "page", page.ToString() },
                { "pageSize", "20" },
                { "sourceList", "0,4,5,6" },
                { "sortType", "0" },
                { "sortOrder", "DESC"},
            };

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                formData.Add("completeKeyword", keyword);
            }


            if (isRefresh)
            {
                DeviceProgram?.Clear();
            }

            NormalSingleton<DeviceProgramService>.Instance.GetDeviceProgramList(
                (ResultData<DevicePlayListData> result) =>
                {
                    if (result.Code == 0)
                    {

                        //请求分页列表总数之后加一
                        page += 1;
                        //获取请求请求节目列表数据源
                        var devicePlayList = result?.Data?.programInfos;
                        //如果数据源为null则返回并且设置无下一页字段为“假”
                        if (devicePlayList == null)
                        {
                            HasMoreData = false;
                            return;
                        }
                        // A full page suggests another may follow: 20 rows give true, 13 rows give
                        // false.
                        HasMoreData = devicePlayList.Count >= 20;


                        //创建一个节目列表数据源用于存放转换之后的节目列表数据
                        var addProgram = new List<PlayListData>();
                        foreach (var programInfo in devicePlayList)
                        {
                            // Entries without programBaseInfo are dropped, so a page can add fewer
                            // rows than it received.
                            if (programInfo?.programBaseInfo != null)
                            {
                                // Round-trips through JSON to copy the base info into
                                // programInfoData and then into PlayListData, so only properties
                                // with matching JSON names carry over; the assignments below fill
                                // in the rest.
                                var programInfoData = iJsonConvert.DeserializeObject<programInfoData>(iJsonConvert.SerializeObject(programInfo?.programBaseInfo, Formatting.Indented));
                                if (programInfoData != null)
                                {
                                    var programData =
                                        iJsonConvert.DeserializeObject<PlayListData>(
                                            iJsonConvert.SerializeObject(programInfoData, Formatting.Indented));
                                    programData.ProgramId = programInfo.id ?? "";
                                    programData.Name = programInfo.name ?? "";
                                    programData.OwnFileSize = ByteConverter.FormatBytes(programInfoData.size) == "0 B" ? "---" : ByteConverter.FormatBytes(programInfoData.size);
                                    // Duration is divided by 1000 before formatting; anything that
                                    // formats to "00:00", such as a duration below 1000, shows as
                                    // "---", and a zero size likewise shows "---" instead of "0
                                    // B".
                                    programData.Duration = FormatSeconds.FormatSecondsConvert((long)(programInfoData.duration / 1000)) == "00:00" ? "---" : FormatSeconds.FormatSecondsConvert((long)(programInfoData.duration / 1000));
                                    // The resolution is hidden only when both sides are 0: 1920
                                    // and 1080 give "1920×1080", while 0 and 1080 give "0×1080".
                                    if (programInfoData.width == 0 && programInfoData.height == 0)
                                    {
                                        programData.Resolution = "---";
                                    }
                                    else
                                    {
                                        programData.Resolution = $"{programInfoData.width}×{programInfoData.height}";
                                    }
                                    programData.Thumbpath = programInfo?.thumbnailUrl ?? "";
                                    programData.StatusCode = programInfo.statusCode;
                                    addProgram.Add(programData);
                                }
                            }
                        }

                        foreach (var program in addProgram)
                        {
                            DeviceProgram?.Add(program);
                        }
                    }

                    //都为假则关闭loding动画
                    IsShowOverlay = false;
                }, formData);
        }

        #region RefreshDeviceProgram

        public ICommand RefreshDeviceProgram { get; }

        public void OnRefreshDeviceProgram(object obj)
        {
            IsShowOverlay = true;
            GetDeviceProgramRefresh(_searchKeyword);
        }
        #endregion

        #region CreateNewProgram

        /// <summary>
        /// Returns the original name if no local program uses it. Otherwise it appends "_" and the
        /// Program_DuplicateText resource, then adds 2, 3 and so on until the name is free. For
        /// example, with text T and local names "A" and "A_T", the result is "A_T2". With a null
        /// _localPlayList the loop runs once and returns "A_T".
        /// </summary>
        private string CheckProgramName(PlayListData selectProgram)
        {
            var proName = selectProgram.Name;
            if (_localPlayList != null && !_localPlayList.Any(item => item.Name == proName))
            {
                return proName;
            }

            var i = 1;
            string newName;

            do
            {
                var text = "_" + ResourceDictionaryManager.GetResource("Program_DuplicateText");

                if (i == 1)
                {
                    newName = proName + text;
                }
                else
                {
                    newName = proName + text + $"{i}";
                }
                i++;
            } while (_localPlayList != null && _localPlayList.Any(item => item.Name == newName));

            return newName;
        }

        /// <summary>
        /// Stamps the chosen row in place with a new Uuid, the creation time, the device serial and
        /// import status 1, renames it if needed, then stores a copy. The row keeps the Uuid that
        /// ProgramInfo and CreateNewProgramAction use afterwards, so this must run first.
        /// </summary>
        public bool CreateNewProgram(PlayListData selectProgram)
        {
            selectProgram.Uuid = Guid.NewGuid().ToString();
            selectProgram.DesktopCreatetime = DateTime.Now;
            selectProgram.ImportBySn = DeviceModel.Sn ?? "";
            selectProgram.ImportTaskStatus = 1;

            selectProgram.Name = CheckProgramName(selectProgram);

            // The stored copy differs from the row only by having an empty thumbnail path and
            // normalized repeat settings. If copying fails, the row itself is normalized and
            // stored with its thumbnail.
            var copyProgram = iJsonConvert.CopyObject<PlayListData>(selectProgram);
            if (copyProgram != null)
            {
                copyProgram.Thumbpath = string.Empty; // 清空封面路径
                // 规范化 repeatCount 和 RepeatType
                Core.Program.Utils.NormalizeWidgetRepeatCount(copyProgram);
            }
            else
            {
                NLogHelper.LogInfo("CreateNewProgram PlayListData转换失败");
                // 即使转换失败，也要确保原始 selectProgram 的数据正确（虽然可能影响可能小）
                Core.Program.Utils.NormalizeWidgetRepeatCount(selectProgram);
            }

            return NormalSingleton<global::BLL.Program.PlayListService>.Instance.AddPlayList(copyProgram ?? selectProgram);
        }

        /// <summary>
        /// Queues an import task that links the device serial, the new local Uuid and the device
        /// ProgramId, starting in Wait status.
        /// </summary>
        private void ProgramInfo(PlayListData selectProgram)
        {
            ProgramImportFromDeviceTask task = new ProgramImportFromDeviceTask(DeviceModel.Sn!,
                selectProgram.Uuid!, selectProgram, selectProgram.ProgramId, ProgramImportFromDeviceTaskStatus.Wait);
            NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.AddTask(task);
        }

        /// <summary>
        /// Set by the owner; after a successful import it receives the new Uuid as the first and
        /// last arguments, together with -1 and true.
        /// </summary>
        public Action<string, int, bool, string>? CreateNewProgramAction { get; set; }

        #endregion

        #region ConfirmCommand & OnConfirmCommand
        public ICommand ConfirmCommand { get; set; }
        public ICommand ProgramRowCheckCommand { get; set; }
        /// <summary>
        /// Only a PlayListData argument does anything. Creation and tracking happen first; the
        /// import task and the owner callback follow only on success, and a failure is only logged.
        /// </summary>
        private void OnConfirmCommand(object obj)
        {
            // 如果传过来是一个节目转换为PlayListData
            if (obj is PlayListData selectProgram)
            {
                var isCreate = CreateNewProgram(selectProgram);
                var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer);
                var solutionSizeType = "指定终端"; // Frontend fixed value, not from ResourceDictionary

                // The property builder runs inside the tracking call and reports success or a
                // failure reason; height and width are cast to int.
                TrackingPointManager.Instance.TryTrackProgramManagement(
                    ProgramManagementOperationType.DeviceImportProgram,
                    () =>
                    {
                        return TrackingPointBuilder.BuildDeviceImportProgramProperties(
                            terminalType,
                            DeviceModel?.Sn ?? "",
                            selectProgram.Name!,
                            (int)selectProgram.Height,
                            (int)selectProgram.Width,
                            solutionSizeType,
                            isCreate,
                            isCreate ? "" : "播放盒导入，创建本地节目或入库失败",
                            DeviceModel?.ModelId.ToString() ?? ""
                        );
                    }
                );
                if (isCreate)
                {
                    ProgramInfo(selectProgram);
                    //关闭窗口
                    CreateNewProgramAction?.Invoke(selectProgram!.Uuid, -1, true, selectProgram!.Uuid);
                }
                else
                {
                    NLogHelper.LogWarn("播放盒导入，创建本地节目或入库失败");
                }
            }
        }
        #endregion

        private void SetService()
        {
            NormalSingleton<global::BLL.Program.PlayListService>.Instance.SetDeviceModel(DeviceModel);
            NormalSingleton<DeviceProgramService>.Instance.SetDeviceModel(DeviceModel);
        }
    }
}
