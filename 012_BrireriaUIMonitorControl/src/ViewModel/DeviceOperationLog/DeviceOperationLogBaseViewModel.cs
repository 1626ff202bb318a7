/*
 * Loads one page of run records and one page of alert records for the selected device through that
 * device's log repository. A load starts on page load, on a change of selected device, and on
 * refresh, and each start first clears both lists. The two requests run independently. Their
 * results are posted to the UI dispatcher and dropped if the selection has moved to another serial
 * number in the meantime. Page and PageSize feed both requests.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using Brireria.Core.Device.Log.Model;
using Brireria.UI.MonitorControl.Models;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog
{
    /// <summary>
    /// The device operation log page: for the selected device, one page of its run records
    /// (tab 0) and of its alarm records (tab 1), newest first, read from the terminal.
    /// </summary>
    public class DeviceOperationLogBaseViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// True while the page is loaded; the logs are read only then.
        /// </summary>
        private bool _isLoaded;

        public ObservableCollection<TreeDeviceItemModel> DeviceList { get; } = new ObservableCollection<TreeDeviceItemModel>();

        public ObservableCollection<RunRecordDisplayItem> OperationLogList { get; } = new ObservableCollection<RunRecordDisplayItem>();

        public ObservableCollection<AlertRecordItem> AlarmLogList { get; } = new ObservableCollection<AlertRecordItem>();

        private TreeDeviceItemModel? _selectDeviceModel;
        public TreeDeviceItemModel? SelectDeviceModel
        {
            get { return _selectDeviceModel; }
            set
            {
                // Only an actual change, where SetProperty returns true, triggers a reload;
                // setting the same device again does not.
                if (SetProperty(ref _selectDeviceModel, value))
                {
                    RefreshSelectedDeviceIfCanLoad();
                }
            }
        }

        private int _selectedTabIndex;
        /// <summary>
        /// 0 运行记录，1 告警记录
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { SetProperty(ref _selectedTabIndex, value); }
        }

        private bool _isGroup;
        /// <summary>
        /// Opened from the group control page (several devices to choose from).
        /// </summary>
        public bool IsGroup
        {
            get { return _isGroup; }
            set { SetProperty(ref _isGroup, value); }
        }

        private int _page = 1;
        /// <summary>
        /// 当前页（从 1 起）
        /// </summary>
        public int Page
        {
            get { return _page; }
            set { SetProperty(ref _page, value); }
        }

        private int _pageSize = 20;
        public int PageSize
        {
            get { return _pageSize; }
            set { SetProperty(ref _pageSize, value); }
        }

        private int _totalPages;
        public int TotalPages
        {
            get { return _totalPages; }
            set { SetProperty(ref _totalPages, value); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ??= new DelegateCommand<object>(_ => RefreshSelectedDeviceIfCanLoad(), _ => true);

        public override void OnLoaded()
        {
            base.OnLoaded();
            // The flag is set before the refresh, because the refresh returns early while it is
            // false.
            _isLoaded = true;
            RefreshSelectedDeviceIfCanLoad();
        }

        public override void OnUnLoad()
        {
            // Clearing the flag first makes later selection changes skip loading until the page
            // loads again. Requests already sent still deliver their results.
            _isLoaded = false;
            base.OnUnLoad();
        }

        /// <summary>
        /// Reads both lists again for the selected device; nothing happens before the page is
        /// loaded or without a selected device.
        /// </summary>
        public void RefreshSelectedDeviceIfCanLoad()
        {
            // The lists are cleared before the early returns, so an unloaded page or a missing
            // device leaves both lists empty.
            OperationLogList.Clear();
            AlarmLogList.Clear();
            var device = SelectDeviceModel?.DeviceModel;
            if (!_isLoaded || device == null)
            {
                return;
            }
            // A device that offers no log repository gets empty lists and no request.
            var repository = new DeviceControlRepositories(device).LogRepository;
            if (repository == null)
            {
                return;
            }
            // The serial number is captured so each callback can tell whether its reply still
            // belongs to the selected device.
            var sn = device.Sn;
            IsLoading = true;
            repository.GetRunRecordList(new RunRecordQueryRequest { Page = Page, PageSize = PageSize }, result =>
            {
                UiDispatcherHelper.Post(() =>
                {
                    // IsLoading follows only the run record request, and it is cleared even for a
                    // stale reply, before the serial check.
                    IsLoading = false;
                    if (SelectDeviceModel?.DeviceModel?.Sn != sn)
                    {
                        return;
                    }
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        // TotalPages comes from the run record reply only; alert replies leave it
                        // unchanged.
                        TotalPages = result.Data.TotalPages;
                        OperationLogList.TryAddAll(result.Data.Records.Select(x => new RunRecordDisplayItem(x)));
                        return;
                    }
                    NLogHelper.LogWarn($"DeviceOperationLog GetRunRecordList failed sn={sn}, code={result?.Code}, message={result?.Message}");
                });
            });
            repository.GetAlertRecordList(new AlertRecordQueryRequest { Page = Page, PageSize = PageSize }, result =>
            {
                UiDispatcherHelper.Post(() =>
                {
                    // A reply for a device that is no longer selected is dropped, so results from
                    // quick successive selections do not mix in one list.
                    if (SelectDeviceModel?.DeviceModel?.Sn != sn)
                    {
                        return;
                    }
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        AlarmLogList.TryAddAll(result.Data.Records);
                        return;
                    }
                    NLogHelper.LogWarn($"DeviceOperationLog GetAlertRecordList failed sn={sn}, code={result?.Code}, message={result?.Message}");
                });
            });
        }
    }
}
