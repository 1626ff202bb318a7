using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using BLL.Program;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.Device;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Model.Data;
using brireria.Core.Device.Model.Device;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// View model of the schedule editor: the stored schedules, the programs of the selected one with
    /// their play times, and save, publish, export and import through the schedule services.
    /// </summary>
    public class ScheduleEditViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The end time that means "always valid" to the import and export code.
        /// </summary>
        private const string FOREVER_END_TIME = "4012-01-01T23:59:59Z+08:00";

        private TreeDeviceItemModel? _selectedTreeItemModel;
        private ScheduleData? _selectedSchedule;
        private PlayListData? _selectedProgram;
        private string _scheduleName = string.Empty;
        private string _status = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ScheduleEditViewModel()
        {
            NewCommand = new DelegateCommand<object>(_ => OnNew());
            RenameCommand = new DelegateCommand<object>(_ => OnRename());
            CopyCommand = new DelegateCommand<object>(_ => OnCopy());
            DeleteCommand = new DelegateCommand<object>(_ => OnDelete());
            AddProgramCommand = new DelegateCommand<object>(_ => OnAddProgram());
            RemoveProgramCommand = new DelegateCommand<object>(entry => Entries.Remove(entry as Schedule2Playlist));
            SaveCommand = new DelegateCommand<object>(_ => Save());
            PublishCommand = new DelegateCommand<object>(_ => OnPublish());
            ExportCommand = new DelegateCommand<object>(_ => OnExport());
            ImportCommand = new DelegateCommand<object>(_ => OnImport());
            ProgramPageCommand = new DelegateCommand<object>(_ => SkipProgramPage?.Invoke());
        }

        /// <summary>
        /// Jumps back to the program page; set by the device page on every visit.
        /// </summary>
        public Action? SkipProgramPage { get; set; }

        /// <summary>
        /// Asks for a login (or tells the terminal is offline); set through the schedule page.
        /// </summary>
        public Action? ShowLogin { get; set; }

        /// <summary>
        /// The terminal the device page shows; setting it reloads the schedules and local programs.
        /// </summary>
        public TreeDeviceItemModel? SelectedTreeItemModel
        {
            get => _selectedTreeItemModel;
            set
            {
                _selectedTreeItemModel = value;
                Raise(nameof(SelectedTreeItemModel));
                Reload();
            }
        }

        public ObservableCollection<ScheduleData> Schedules { get; } = new();

        public ObservableCollection<Schedule2Playlist> Entries { get; } = new();

        /// <summary>
        /// The local programs that can be added to the selected schedule.
        /// </summary>
        public List<PlayListData> Programs { get; private set; } = new();

        public ScheduleData? SelectedSchedule
        {
            get => _selectedSchedule;
            set
            {
                _selectedSchedule = value;
                ScheduleName = value?.Name ?? string.Empty;
                Entries.Clear();
                if (value != null)
                {
                    foreach (var entry in NormalSingleton<Schedule2PlayListService>.Instance.GetScheduleRelationsByScheduleUuid(value.Uuid))
                    {
                        Entries.Add(entry);
                    }
                }
                Raise(nameof(SelectedSchedule));
            }
        }

        public PlayListData? SelectedProgram
        {
            get => _selectedProgram;
            set { _selectedProgram = value; Raise(nameof(SelectedProgram)); }
        }

        /// <summary>
        /// The name typed for the selected schedule; Rename stores it.
        /// </summary>
        public string ScheduleName
        {
            get => _scheduleName;
            set { _scheduleName = value; Raise(nameof(ScheduleName)); }
        }

        /// <summary>
        /// The outcome of the last action.
        /// </summary>
        public string Status
        {
            get => _status;
            set { _status = value; Raise(nameof(Status)); }
        }

        public ICommand NewCommand { get; }
        public ICommand RenameCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand AddProgramCommand { get; }
        public ICommand RemoveProgramCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand PublishCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ProgramPageCommand { get; }

        private static ScheduleListService Service => NormalSingleton<ScheduleListService>.Instance;

        private DeviceModel? Device => SelectedTreeItemModel?.DeviceModel;

        /// <summary>
        /// Reads the local programs and the schedules again, keeping the selected schedule.
        /// </summary>
        private void Reload()
        {
            Programs = NormalSingleton<PlayListService>.Instance.GetPlayListMetaListByProgramType(ProgramType.Common);
            Raise(nameof(Programs));
            LoadSchedules(SelectedSchedule?.Uuid);
        }

        private void LoadSchedules(string? selectUuid)
        {
            Schedules.Clear();
            foreach (var schedule in Service.GetScheduleDatas() ?? new List<ScheduleData>())
            {
                Schedules.Add(schedule);
            }
            SelectedSchedule = Schedules.FirstOrDefault(s => s.Uuid == selectUuid) ?? Schedules.FirstOrDefault();
        }

        private void OnNew()
        {
            if (Service.CreateDefaultScheduleData(Device?.Width ?? 1920, Device?.Height ?? 1080, out var schedule))
            {
                LoadSchedules(schedule.Uuid);
            }
        }

        private void OnRename()
        {
            var name = ScheduleName.Trim();
            if (SelectedSchedule == null || name.Length == 0 || name == SelectedSchedule.Name)
            {
                return;
            }
            if (Service.CheckScheduleNameIsExists(name))
            {
                Status = "Program_NameExists".GetResource();
                return;
            }
            SelectedSchedule.Name = name;
            Status = (Service.UpdateScheduleData(SelectedSchedule) ? "Device_RenameSuccess" : "Device_RenameFailed").GetResource();
            LoadSchedules(SelectedSchedule.Uuid);
        }

        /// <summary>
        /// The copy takes the entries and gets the name with (n) added, as a copied program does.
        /// </summary>
        private void OnCopy()
        {
            var copy = SelectedSchedule == null ? null : Service.GetScheduleDataByUuid(SelectedSchedule.Uuid);
            if (copy == null)
            {
                return;
            }
            int n = 1;
            while (Service.CheckScheduleNameIsExists($"{copy.Name}({n})"))
            {
                n++;
            }
            copy.Name = $"{copy.Name}({n})";
            if (Service.CopyScheduleData(ref copy))
            {
                LoadSchedules(copy.Uuid);
            }
        }

        private void OnDelete()
        {
            if (SelectedSchedule != null && Service.DeleteScheduleData(SelectedSchedule.Uuid))
            {
                LoadSchedules(null);
            }
        }

        /// <summary>
        /// Adds the picked program, valid from today on, every day.
        /// </summary>
        private void OnAddProgram()
        {
            if (SelectedSchedule == null || SelectedProgram == null)
            {
                return;
            }
            Entries.Add(new Schedule2Playlist
            {
                ScheduleUuid = SelectedSchedule.Uuid,
                PlaylistUuid = SelectedProgram.Uuid,
                ConstraintName = SelectedProgram.Name,
                ConstraintCron = "0 0 0 ? * 1,2,3,4,5,6,7",
                ConstraintStartTime = DateTimeHelper.GetDateTime(DateTime.Today),
                ConstraintEndTime = FOREVER_END_TIME,
            });
        }

        /// <summary>
        /// Stores the selected schedule and replaces its entries with the edited ones.
        /// </summary>
        private bool Save()
        {
            if (SelectedSchedule == null)
            {
                return false;
            }
            var entries = NormalSingleton<Schedule2PlayListService>.Instance;
            SelectedSchedule.DesktopUpdateTime = DateTime.Now;
            bool saved = Service.UpdateScheduleData(SelectedSchedule) && entries.DeleteScheduleAllRelation(SelectedSchedule.Uuid)
                && Entries.All(entries.AddScheduleRelation);
            Status = (saved ? "Common_SaveSuccess" : "Common_SaveFailed").GetResource();
            return saved;
        }

        /// <summary>
        /// Saves, then queues the publish task of the stored schedule for the terminal, as the program
        /// page does; a terminal that is offline or not logged in gets the login instead.
        /// </summary>
        private void OnPublish()
        {
            var device = Device;
            if (device == null || SelectedSchedule == null)
            {
                return;
            }
            if (device.Status == DeviceStatus.Offline || device.Status == DeviceStatus.OnlineNotLogged)
            {
                ShowLogin?.Invoke();
                return;
            }
            if (!Save())
            {
                return;
            }
            if (Service.CheckScheduleIsNull(SelectedSchedule.Uuid))
            {
                Status = "TaskCenter_Failed_PlaylistEmpty".GetResource();
                return;
            }
            Brireria.Core.Program.Publish.Publish.StartPublish(device, Service.GetScheduleDataByUuid(SelectedSchedule.Uuid), Guid.NewGuid().ToString());
            Status = "Publish task added";
        }

        private static string? PickFolder()
        {
            var dialog = new OpenFolderDialog();
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        /// <summary>
        /// Runs an export or import off the UI thread; the status shows the failure it reported, if any.
        /// </summary>
        private async Task Run(Func<Action<ProgressStatus, int, string>, bool> job, string running, string success, string failed)
        {
            string? error = null;
            Status = running.GetResource();
            bool done = await Task.Run(() => job((status, _, message) =>
            {
                if (status == ProgressStatus.Failed && !string.IsNullOrEmpty(message))
                {
                    error = message;
                }
            }));
            Status = done ? success.GetResource() : error ?? failed.GetResource();
        }

        private async void OnExport()
        {
            var schedule = SelectedSchedule == null ? null : Service.GetScheduleDataByUuid(SelectedSchedule.Uuid);
            var device = Device;
            var folder = schedule == null || device == null ? null : PickFolder();
            if (folder != null)
            {
                await Run(progress => ScheduleExportBLL.ExportSchedule(schedule, device, folder, false, progress, CancellationToken.None),
                    "Program_Export_Running", "Program_Export_SuccessTip", "Program_Export_Failed");
            }
        }

        /// <summary>
        /// The names in use are handed over, so imported schedules and programs get names of their own.
        /// </summary>
        private async void OnImport()
        {
            var folder = PickFolder();
            if (folder == null)
            {
                return;
            }
            var scheduleNames = Schedules.Select(s => s.Name).ToList();
            var programNames = Programs.Select(p => p.Name).ToList();
            await Run(progress => ScheduleImportBLL.ImportSchedule(folder, scheduleNames, programNames, progress),
                "Program_Import_Running", "Program_Import_SuccessTip", "Program_Import_Failed_Retry");
            Reload();
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
