/*
 * Browses the cloud's scan-board configuration files and downloads one. LoadFileByCloud fetches
 * the whole directory tree in one background request; navigation after that is local, with
 * _folderPath as a stack of opened folders and RefreshFiles rebuilding Files from the top folder,
 * filtered by SearchText. Clicking a file downloads it to a temporary path, stores LoadedFilePath
 * and calls LoadCloseAction. Both background results come back through RunOnUi and are dropped
 * once Dispose has run, and IsLoading blocks row clicks while a request is out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.PingBoss;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Models.ScreenConfig;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using PingBoss.Mode;

namespace Brireria.UI.MonitorControl.ViewModel.LEDScreen
{
    /// <summary>
    /// 云端接收卡配置文件列表（CloudFlieView）：读取云端目录树，点目录进入，点文件下载到本地缓存后关闭窗口
    /// </summary>
    public class CloudFlieViewMode : ViewModelBase, IDisposable
    {
        /// <summary>
        /// One server object serves the tree request, the temporary path and the download.
        /// </summary>
        private readonly PingBossServer _server = new PingBossServer();

        /// <summary>
        /// 已进入的目录，最后一个为当前目录；空为根目录
        /// </summary>
        private readonly List<RcfgxFileNode> _folderPath = new List<RcfgxFileNode>();

        /// <summary>
        /// The tree from the last successful load; folders carry their children, so entering a
        /// folder needs no further request.
        /// </summary>
        private List<RcfgxFileNode> _rootNodes = new List<RcfgxFileNode>();
        private string _searchText = string.Empty;
        private bool _isLoading;
        private bool _isDisposed;
        private ICommand? _rowCommand;

        /// <summary>
        /// 云端目录地址
        /// </summary>
        public string ServerUrl { get; set; } = CommonRequestUrl.ScanBoardCloudFileUrl;

        /// <summary>
        /// 当前目录下（按搜索文字过滤后）的节点
        /// </summary>
        public ObservableCollection<RcfgxFileNode> Files { get; } = new ObservableCollection<RcfgxFileNode>();

        /// <summary>
        /// 按名称过滤当前目录
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Null is stored as an empty string, which the filter treats as "show everything".
                _searchText = value ?? string.Empty;
                RaisePropertyChanged(nameof(SearchText));
                RefreshFiles();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// 已下载到本地的配置文件路径
        /// </summary>
        public string? LoadedFilePath { get; private set; }

        /// <summary>
        /// 文件下载完成后关闭窗口
        /// </summary>
        public Action? LoadCloseAction { get; set; }

        /// <summary>
        /// 点击一行：目录则进入，文件则下载
        /// </summary>
        public ICommand RowCommand => _rowCommand ??= new DelegateCommand<object>(OnRowCommand);

        /// <summary>
        /// 从云端读取目录树（后台请求，完成后回到界面线程）
        /// </summary>
        public void LoadFileByCloud()
        {
            IsLoading = true;
            string url = ServerUrl;
            // The URL is captured before the task starts, so changing ServerUrl later does not
            // affect this request.
            Task.Run(() => _server.GetRcfgxResponseNew(url)).ContinueWith(task =>
            {
                // A faulted request is handled like an empty response and reported as a read
                // error.
                RcfgxResponseV2? response = task.IsFaulted ? null : task.Result;
                RunOnUi(() =>
                {
                    if (_isDisposed)
                    {
                        return;
                    }
                    IsLoading = false;
                    if (response?.Data == null)
                    {
                        NLogHelper.LogInfo("读取云端配置文件列表失败：" + url);
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), ResultType.Fail);
                        return;
                    }
                    // A successful load replaces the tree and returns to the root folder.
                    _rootNodes = response.Data;
                    _folderPath.Clear();
                    RefreshFiles();
                });
            });
        }

        private void OnRowCommand(object row)
        {
            // Clicks are ignored while a load or download is running, so only one download can be
            // in progress from this list.
            if (row is not RcfgxFileNode node || IsLoading)
            {
                return;
            }
            // Entering a folder clears the search through the field and raises the change
            // directly, so RefreshFiles runs once, for the new folder, and not also from the
            // SearchText setter.
            if ((TreeNodeType)node.Type == TreeNodeType.Directory)
            {
                _folderPath.Add(node);
                _searchText = string.Empty;
                RaisePropertyChanged(nameof(SearchText));
                RefreshFiles();
                return;
            }

            IsLoading = true;
            // The path is computed on the calling thread from the node's name; the same path is
            // stored in LoadedFilePath if the download succeeds.
            string filePath = _server.GetTempFilePath(node.Name);
            Task.Run(() => _server.DownLoadResponse(filePath, node.Url)).ContinueWith(task =>
            {
                // Success needs both a task that did not fault and a true result from the
                // download.
                bool isSuccess = !task.IsFaulted && task.Result;
                RunOnUi(() =>
                {
                    if (_isDisposed)
                    {
                        return;
                    }
                    IsLoading = false;
                    if (!isSuccess)
                    {
                        NLogHelper.LogInfo("下载云端配置文件失败：" + node.Url);
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), ResultType.Fail);
                        return;
                    }
                    LoadedFilePath = filePath;
                    LoadCloseAction?.Invoke();
                });
            });
        }

        private void RefreshFiles()
        {
            // The last entry of _folderPath is the current folder, e.g. a path [A, B] shows
            // B.Children; a folder whose Children is null shows an empty list.
            List<RcfgxFileNode> nodes = _folderPath.Count == 0
                ? _rootNodes
                : _folderPath[_folderPath.Count - 1].Children ?? new List<RcfgxFileNode>();
            Files.Clear();
            // Case-insensitive substring match, e.g. "cab" matches "Cabinet_P2"; an empty search
            // keeps every node.
            foreach (RcfgxFileNode node in nodes.Where(n => string.IsNullOrEmpty(_searchText)
                         || n.Name.Contains(_searchText, StringComparison.OrdinalIgnoreCase)))
            {
                Files.Add(node);
            }
        }

        private static void RunOnUi(Action action)
        {
            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            // With no application dispatcher, or when already on the UI thread, the action runs
            // inline; otherwise it is queued to the UI thread.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// 窗口关闭：之后返回的请求结果不再处理
        /// </summary>
        public void Dispose()
        {
            // Pending callbacks check this flag and return; the requests themselves are not
            // stopped.
            _isDisposed = true;
            LoadCloseAction = null;
            Files.Clear();
        }
    }
}
