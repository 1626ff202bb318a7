/*
 * Drives a dialog that finds devices either by one IPv4 address or by a range whose first three
 * octets match. The search command starts a worker thread that validates the input, stops any
 * running search, clears the list on the UI thread and asks DeviceListService to search the
 * addresses. Each result callback is marshalled to the dispatcher, de-duplicated by Sn, filtered
 * against the requested address or range, and appended. The thread then waits about four seconds,
 * hides the loading indicator and reports a search tracking event. Confirm hands the IPs of the
 * selected rows to ConfirmAction. The tri-state select-all flag is recomputed whenever rows are
 * added or removed.
 */
using Base.MessageCenter;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Device.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Device.ViewModel
{
    public class SearchDeviceByIpViewModel : ViewModelBase
    {
        public Action? CloseAction { get; set; }
        /// <summary>
        /// Splits dotted addresses into octets for the range checks in SearchIPs.
        /// </summary>
        private static readonly char[] separator = { '.' };
        private string _ip;
        public string IP
        {
            get { return _ip; }
            set { 
                SetProperty(ref _ip, value);
                // IsEmptyIp is computed from IP and has no backing field, so its change must be
                // raised by hand here.
                RaisePropertyChanged("IsEmptyIp");
            }
        }

        /// <summary>
        /// A search runs in single-address mode only when IsIPType is true. Otherwise it runs a
        /// range search, which is the default.
        /// </summary>
        private bool _isIPType = false;
        public bool IsIPType
        {
            get { return _isIPType; }
            set { SetProperty(ref _isIPType, value); }
        }

        private bool _isIPScopeType = true;
        public bool IsIPScopeType
        {
            get { return _isIPScopeType; }
            set { SetProperty(ref _isIPScopeType, value); }
        }

        private string? _endIP;
        public string? EndIP
        {
            get { return _endIP; }
            set { SetProperty(ref _endIP, value); }
        }

        private ObservableCollection<AppointIpDeviceModel> _devicelist = new ObservableCollection<AppointIpDeviceModel>();
        public ObservableCollection<AppointIpDeviceModel> Devicelist
        {
            get { return _devicelist; }
            set { SetProperty(ref _devicelist, value); }
        }
        private AppointIpDeviceModel _deviceByIp;
        public AppointIpDeviceModel DeviceByIp
        {
            get { return _deviceByIp; }
            set { SetProperty(ref _deviceByIp, value); }
        }

        private bool _isEnableOKBtn;
        public bool IsEnableOKBtn
        {
            get { return _isEnableOKBtn; }
            set { SetProperty(ref _isEnableOKBtn, value); }
        }
        private bool _isSearchBtnClick;

        public bool IsSearchBtnClick
        {
            get { return _isSearchBtnClick; }
            set { SetProperty(ref _isSearchBtnClick, value); }
        }
        private bool _isShowLoadingPic;
        public bool IsShowLoadingPic
        {
            get { return _isShowLoadingPic; }
            set { SetProperty(ref _isShowLoadingPic, value); }
        }
        public bool IsEmptyIp
        {
            // Also treats "..." as empty, that is, three separators with no digits between them.
            get { return string.IsNullOrEmpty(IP) || IP == "..."; }
        }

        private bool _isValidScopeIP;
        public bool IsValidScopeIP
        {
            get { return _isValidScopeIP; }
            set { SetProperty(ref _isValidScopeIP, value); }
        }
        private bool _isValidScopeRangeIP;
        public bool IsValidScopeRangeIP
        {
            get { return _isValidScopeRangeIP; }
            set { SetProperty(ref _isValidScopeRangeIP, value); }
        }
        public ICommand SearchConfirmCmd { get; set; }
        public ICommand ConfirmCmd { get; set; }
        /// <summary>
        /// Receives the IP addresses of the selected rows in list order, which can be an empty
        /// list.
        /// </summary>
        public Action<List<string>>? ConfirmAction { get; set; }
        public SearchDeviceByIpViewModel()
        {
            SearchConfirmCmd = new DelegateCommand<object>(OnSearchConfirm, arg => true);
            ConfirmCmd = new DelegateCommand<object>(OnConfirm, arg => true);
            IsShowLoadingPic = false;
            Devicelist.CollectionChanged += Devicelist_CollectionChanged;
        }
        /// <summary>
        /// CloseAction runs before the list is collected. For example, with three rows where rows 1
        /// and 3 are selected, ConfirmAction gets those two IPs. The window passed as the command
        /// parameter, if any, is closed afterwards.
        /// </summary>
        private void OnConfirm(object obj)
        {
            CloseAction?.Invoke();
            List<string> devicslist = new List<string>();
            foreach (var item in Devicelist)
            {
                if (item.IsSelected)
                {
                    devicslist.Add(item.IpAddress);
                }
            }
            ConfirmAction?.Invoke(devicslist);
            if (obj is Window window) { window.Close(); }
        }
        /// <summary>
        /// Work runs on a new thread so that the blocking service calls and the sleeps stay off the
        /// UI thread. Because the command is always enabled, another click starts another thread,
        /// whose SearchDevices first stops the current search.
        /// </summary>
        private void OnSearchConfirm(object obj)
        {
            IsShowLoadingPic = true;
            NLogHelper.LogDebug(LogModuleType.UserGui, $"[UI DIALOG] IpSearch start: SearchDeviceByIpViewModel mode={(IsIPType ? "single" : "range")}", "OnSearchConfirm");
            Thread thread = new Thread(() =>
            {
                try
                {
                    if (IsIPType)
                    {
                        // Failed validation hides the indicator and returns early. The finally
                        // block still runs, so tracking is reported for invalid input too.
                        if (!SearchIP())
                        {
                            IsShowLoadingPic = false;
                            return;
                        }
                    }
                    else
                    {
                        if (!SearchIPs())
                        {
                            IsShowLoadingPic = false;
                            return;
                        }
                    }
                    // Keeps the loading indicator up for about four seconds after the search
                    // starts, unless a result callback hides it sooner.
                    for (int i = 0; i < 4; i++)
                    {
                        Thread.Sleep(1000);
                    }
                    IsShowLoadingPic = false;
                }
                finally
                {
                    // Runs after success, early return or exception, so each search thread logs
                    // its end, resets the indicator and reports tracking once.
                    NLogHelper.LogDebug(LogModuleType.UserGui, "[UI DIALOG] IpSearch end: SearchDeviceByIpViewModel", "OnSearchConfirm");
                    IsShowLoadingPic = false;
                    ReportSearchTracking();
                }
            });
            thread.Start();
        }

        /// <summary>
        /// 上报搜索操作埋点
        /// </summary>
        private void ReportSearchTracking()
        {
            // Devicelist is read on the UI thread, where it is modified. If Application.Current is
            // null, the whole report is skipped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                var operationType = IsIPType ? SearchOperationType.IpSearch : SearchOperationType.IpRangeSearch;
                // 收集搜索到的SN列表
                string snList = string.Join(",", Devicelist.Select(d => d.Sn).Where(s => !string.IsNullOrEmpty(s)));
                TrackingPointManager.Instance.TryTrackSearch(operationType,
                    () => TrackingPointBuilder.BuildSearchProperties(operationType, Devicelist.Count > 0, snList));
            });
        }
        private bool SearchIP()
        {
            // The same address becomes both start and end, which sends SearchDevices down its
            // exact-match path.
            if (string.IsNullOrWhiteSpace(IP)||!ValidHelper.IsValidIPParam(IP)) {
                return false;            
            }
            SearchDevices(IP, IP);
            return true;
        }
        private bool SearchIPs()
        {
            if (string.IsNullOrWhiteSpace(IP) || string.IsNullOrWhiteSpace(EndIP))
            {                
                return false;
            }
            if (!ValidHelper.IsValidIPParam(IP) || !ValidHelper.IsValidIPParam(EndIP)) { 
                return false;
            }
            var ipArr = IP.Split(separator);
            var endIpArr = EndIP.Split(separator);
            if(ipArr[0] != endIpArr[0] || ipArr[1] != endIpArr[1]|| ipArr[2] != endIpArr[2])
            {
                return false;
            }
            // Compares the last octets as numbers, so a start of 9 and an end of 10 passes,
            // although the strings "9" and "10" compare the other way.
            if(Convert.ToInt32(ipArr[3]) > Convert.ToInt32(endIpArr[3]))
            {
                return false;
            }
            SearchDevices(IP, EndIP);
            return true;
        }
        private void SearchDevices(string startIp, string endIp)
        {
            // Stops the previous search before clearing. The clear is dispatched because the bound
            // collection must change on the UI thread, not on this worker.
            DeviceListService.StopSearchDevices();
            Application.Current.Dispatcher.Invoke(() => Devicelist.Clear());
            // The callback can fire once per device found, and each call is marshalled to the UI
            // thread before it touches the list or the flags.
            DeviceListService.StartSearchByIps(startIp, endIp, res =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A device reported twice is listed once. Count + 1 gives 1-based row numbers,
                    // for example the third accepted device gets 3.
                    if (!Devicelist.Any(x => x.Sn == res.Sn))
                    {
                        //单个ip搜索，直接赋值，范围搜索，需要比较
                        if (startIp == endIp)
                        {
                            // In single mode, a device is accepted only if the IP it reports
                            // equals the requested address exactly.
                            if (res.IpAddress == startIp)
                            {
                                NLogHelper.LogDebug("指定搜索" + startIp + "到设备" + res.Sn);
                                Devicelist.Add(new AppointIpDeviceModel(res.Sn, Devicelist.Count + 1, res.AliasName, res.ProductName, res.IpAddress));
                                // Enables OK as soon as one device has been accepted.
                                IsEnableOKBtn = true;
                            }
                            else
                            {
                                NLogHelper.LogDebug($"指定搜索{startIp}到设备{res.Sn}，IP不匹配：{res.IpAddress}");
                            }
                        }
                        else
                        {
                            // 按IP前缀及末段数值进行比较
                            string resIp = res.IpAddress;
                            string resPrefix = resIp.Substring(0, resIp.LastIndexOf('.'));
                            string startPrefix = startIp.Substring(0, startIp.LastIndexOf('.'));
                            string endPrefix = endIp.Substring(0, endIp.LastIndexOf('.'));
                            string resLast = resIp.Substring(resIp.LastIndexOf('.') + 1);
                            string startLast = startIp.Substring(startIp.LastIndexOf('.') + 1);
                            string endLast = endIp.Substring(endIp.LastIndexOf('.') + 1);

                            int resInt = int.Parse(resLast);
                            int startInt = int.Parse(startLast);
                            int endInt = int.Parse(endLast);

                            if (resPrefix == startPrefix && resPrefix == endPrefix)
                            {
                                if (resInt >= startInt && resInt <= endInt)
                                {
                                    NLogHelper.LogDebug($"范围搜索{startIp}-{endIp}到设备{res.Sn}");
                                    Devicelist.Add(new AppointIpDeviceModel(res.Sn, Devicelist.Count + 1, res.AliasName, res.ProductName, res.IpAddress));
                                    IsEnableOKBtn = true;
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"范围搜索{startIp}-{endIp}，IP不匹配：{res.IpAddress}");
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"范围搜索{startIp}-{endIp}，IP前缀不匹配：{res.IpAddress}");
                            }
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug("搜索到设备，已存在不处理：" + res.Sn);
                    }
                    // Hides the indicator after every callback, including duplicates and rejected
                    // addresses.
                    IsShowLoadingPic = false;
                });
            });
        }
        private bool? _isSelectedAll;
        /// <summary>
        /// Is true when every row is selected and false when none are. It is null when the
        /// selection is mixed or the list is empty.
        /// </summary>
        public bool? IsSelectedAll
        {
            get => _isSelectedAll;
            set => SetProperty(ref _isSelectedAll, value);
        }
        /// <summary>
        /// Fires only when rows are added, removed or cleared. ObservableCollection does not raise
        /// it when a row's IsSelected changes.
        /// </summary>
        private void Devicelist_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIsSelectedAll();
        }
        private void UpdateIsSelectedAll()
        {
            // Covers Devicelist being set to null through its setter as well as an empty list.
            if (Devicelist == null || Devicelist.Count == 0)
            {
                IsSelectedAll = null;
                return;
            }
            if (Devicelist.All(d => d.IsSelected))
                IsSelectedAll = true;
            else if (Devicelist.All(d => !d.IsSelected))
                IsSelectedAll = false;
            else
                IsSelectedAll = null;
        }
    }
}
