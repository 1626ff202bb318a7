/*
 * Shows the outcome of an application update check. The parameterless constructor starts a check
 * through CheckUpdateService and posts the result to the UI thread, while the other constructor
 * displays a result that was already fetched. ShowResult settles on one of three states: failed,
 * up to date, or a newer version with its description. It keeps the result only in the last case.
 * The update button downloads the package into a cached zip, passes it to InstallAppAndReboot and
 * shuts the application down.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Network.Http;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.CheckUpdate;
using Brireria.Bll.Software.CheckUpdate;
using Config;

namespace Brireria.UI.Toolsmenu.View.Help.CheckUpdate
{
    /// <summary>
    /// 上位机升级窗口：无参时先调用 CheckUpdateService 检查，有参时直接展示已检出的新版本；
    /// 「立即更新」下载安装包后交给 CheckUpdateService 安装并退出程序。
    /// </summary>
    public partial class CheckUpdateWindow
    {
        /// <summary>
        /// This is set only when a newer version is shown, and UpdateButton_Click depends on it.
        /// </summary>
        private CheckUpdateResult _result;

        public CheckUpdateWindow()
        {
            InitializeComponent();
            Init();
            StatusText.Text = ResourceDictionaryManager.GetResource("CheckUpdate_Checking");
            // The check runs fire-and-forget, and CheckAsync catches its own exceptions.
            _ = CheckAsync();
        }

        public CheckUpdateWindow(CheckUpdateResult result)
        {
            InitializeComponent();
            Init();
            // A supplied result is treated as a successful check.
            ShowResult(result, true);
        }

        private void Init()
        {
            Owner = Application.Current?.MainWindow;
            CurrentVersionText.Text = string.Format(ResourceDictionaryManager.GetResource("CheckUpdate_CurrentVersion"), CommonAppConfig.VersionName);
        }

        private async Task CheckAsync()
        {
            try
            {
                // The callback posts through UiDispatcherHelper so ShowResult touches the controls
                // on the UI thread.
                await NormalSingleton<CheckUpdateService>.Instance.CheckUpdate(result =>
                    UiDispatcherHelper.Post(() => ShowResult(result.Data, result.IsSuccess)));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("CheckUpdateWindow check failed", ex);
                // The constructor runs on the UI thread and the await keeps that context, so this
                // direct call runs there too.
                ShowResult(null, false);
            }
        }

        private void ShowResult(CheckUpdateResult result, bool isSuccess)
        {
            if (!isSuccess)
            {
                StatusText.Text = ResourceDictionaryManager.GetResource("CheckUpdate_Failed");
                return;
            }

            // A successful check with a null result also counts as up to date. Otherwise
            // HasNewVersion compares the result with the running VersionCode.
            if (result == null || !result.HasNewVersion(CommonAppConfig.VersionCode))
            {
                StatusText.Text = ResourceDictionaryManager.GetResource("CheckUpdate_UpToDate");
                return;
            }

            _result = result;
            StatusText.Text = string.Format(ResourceDictionaryManager.GetResource("CheckUpdate_NewVersion"),
                result.AnnexesDescription?.VersionName ?? result.ProductVersion);
            DescriptionText.Text = result.UpgradeDescription?.GetDescriptionString() ?? string.Empty;
            // With no download address, a newer version is shown but cannot be installed from
            // here.
            UpdateButton.Visibility = string.IsNullOrEmpty(result.DownloadAddress) ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (_result == null || string.IsNullOrEmpty(_result.DownloadAddress))
            {
                return;
            }

            // The button is disabled to block a second concurrent download, and only the failure
            // path enables it again.
            UpdateButton.IsEnabled = false;
            StatusText.Text = ResourceDictionaryManager.GetResource("CheckUpdate_Downloading");
            try
            {
                // The zip is named after the version name, falling back to the product version and
                // then "update", and placed in the SoftWareUpdate cache folder.
                var zipPath = CommonFolderHelper.GetCachePath(
                    (_result.AnnexesDescription?.VersionName ?? _result.ProductVersion ?? "update") + ".zip", "SoftWareUpdate");
                using (var httpClient = new HttpClient())
                {
                    var response = await new NetHttpClient(httpClient).DownloadStream(_result.DownloadAddress);
                    if (!response.IsSuccess)
                    {
                        // A failed response is turned into an exception so the catch block shows
                        // the failed status.
                        throw new IOException($"download failed: {response.Code} {response.Message}");
                    }

                    // Both streams are closed before installing, so the zip is fully written to
                    // disk.
                    using (var source = response.Data)
                    using (var target = File.Create(zipPath))
                    {
                        await source.CopyToAsync(target);
                    }
                }

                NormalSingleton<CheckUpdateService>.Instance.InstallAppAndReboot(zipPath);
                // The application shuts down only after InstallAppAndReboot returns without
                // throwing.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("CheckUpdateWindow update failed", ex);
                StatusText.Text = ResourceDictionaryManager.GetResource("CheckUpdate_Failed");
                // The button is enabled again so the user can retry.
                UpdateButton.IsEnabled = true;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
