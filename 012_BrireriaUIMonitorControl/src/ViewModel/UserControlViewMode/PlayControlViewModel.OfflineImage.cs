/*
 * Lets the user replace a device's offline picture and reads that picture back for display. The
 * upload path runs OnOfflinePictureCmd, then ValidateImage, copies the file into the local boot
 * preset picture folder, then calls SetOfflineImageRemotePath: it asks the device for an upload
 * directory based on file size, sends the file there, and on success decodes the local copy
 * through LoadImageAsync. GetOfflineImage runs the reverse path: it reads the device's file list,
 * downloads the picture into the same local folder and decodes it the same way. Both paths share
 * HasCustomizeImage and CustomizeImageBitMap and only contact the device when
 * IsSupportCustomizeImage is set. A separate helper relabels the render mode list in the current
 * language.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.PlayControl.Model;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Linq;
using System.Threading.Tasks;
using Config;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common.ViewModel;
using Newtonsoft.Json;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// 下发断网图片命令
        /// 1、选择图片
        /// 2、验证图片
        /// 3、获取远程存储路径
        /// 4、下发到设备
        /// </summary>
        /// <param name="obj"></param>
        public void OnOfflinePictureCmd(object obj)
        {
            // The click is tracked before the dialog opens, so attempts the user cancels are
            // recorded too.
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickOfflineImage, PlayControlService.Instance.DeviceModel);
            // A WinForms dialog is used from this WPF view model; RestoreDirectory puts the
            // process's current directory back after the dialog closes.
            System.Windows.Forms.OpenFileDialog openfile = new System.Windows.Forms.OpenFileDialog();
            openfile.RestoreDirectory = true;
            // The text before the bar is the label shown to the user, and the part after it is the
            // semicolon-separated list of extensions offered.
            openfile.Filter = "PICTURE |*.jpg;*.jpeg;*.png;*.bmp";
            // Any result other than OK, such as Cancel or closing the window, only writes a log
            // entry.
            if (openfile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On rejection ValidateImage has already shown the error, so nothing else happens
                // here.
                if (ValidateImage(openfile.FileName))
                {
                    NLogHelper.LogDebug("断网图片上传，xiafale");
                    // Only the file name is kept, so C:\pics\a.png becomes a.png under
                    // BootPresetPicPath; a picture with the same name from another folder lands on
                    // the same target.
                    string fileName = Path.GetFileName(openfile.FileName);
                    string targetPath = Path.Combine(CommonFolderHelper.BootPresetPicPath, fileName);
                    // Any earlier local file with that name is deleted first, so the copy starts
                    // from an empty target.
                    if (File.Exists(targetPath))
                    {
                        NLogHelper.LogDebug("断网图片上传，本地存在图片，删除后复制");
                        File.Delete(targetPath);
                    }
                    FileManager.CopyFile(openfile.FileName, targetPath);
                    NLogHelper.LogDebug($"断网图片上传，本地路径：{targetPath}");
                    // The local copy, not the user's original file, is what gets sent and later
                    // displayed.
                    SetOfflineImageRemotePath(targetPath);
                }
            }
            else
            {
                NLogHelper.LogDebug("自定义断网图片，用户取消");
            }
        }

        /// <summary>
        /// 验证图片合法性
        /// </summary>
        /// <param name="filePath"></param>
        private bool ValidateImage(string filePath)
        {
            // Any exception while decoding, such as an unreadable or non-image file, is caught
            // below and shows the control error message instead of the size error.
            try
            {
                BitmapImage image = FileManager.GetImage(filePath);
                // Width over 1920 or height over 1080 is rejected: 1920x1080 passes, 1921x1080
                // fails, and a 1080x1920 portrait picture fails because its height is 1920.
                if (image.PixelWidth > 1920 || image.PixelHeight > 1080)
                {
                    // Invoke runs the message on the UI thread and waits for it before returning
                    // false.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("TX_OfflinePictureError"),
                            ResultType.Error);
                    });
                    return false;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("设置失败，请选择其他文件", ex);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("TX_OfflinePictureControlError"),
                        ResultType.Error);
                });
                return false;
            }

            return true;
        }
        /// <summary>
        /// 启动作为删除过了后的，在进图片文件刷新的时候，如果存在就需要回读断网图片和数据
        /// </summary>
        private void GetOfflineImage()
        {
            // The flag and bitmap are cleared before asking the device, so a failed or empty
            // readback leaves no earlier picture on screen.
            if (IsSupportCustomizeImage)
            {
                HasCustomizeImage = false;
                CustomizeImageBitMap = null;
                NLogHelper.LogDebug("断网图片回读，开始");
                PlayControlService.Instance.GetOffLineImageInfo((rst) =>
                {
                    if (rst != null && rst.IsSuccess)
                    {
                        // For NVR devices the readback stops here even on success, leaving the
                        // flag and bitmap cleared.
                        if (PlayControlService.Instance.DeviceModel.DeviceType == DeviceType.NVR)
                            return;
                        // Only the first entry whose fileType is Picture is used, and its filePath
                        // gives the file's location on the device.
                        FileList fileList = rst.Data;
                        if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                        {
                            if (fileList.customFileList.Any(x => x.fileType == (int)OfflineFileType.Picture))
                            {
                                //断网图片
                                string remoteFullPath = fileList.customFileList.First(x => x.fileType == (int)OfflineFileType.Picture).filePath;
                                NLogHelper.LogDebug($"断网图片回读，路径成功:{remoteFullPath}");
                                if (!string.IsNullOrEmpty(remoteFullPath))
                                {
                                    // The file is downloaded into the local preset folder under
                                    // the remote file's name: a remote /x/y/a.png becomes
                                    // BootPresetPicPath\a.png.
                                    string fileName = Path.GetFileName(remoteFullPath);
                                    string currentFullPath = Path.Combine(CommonFolderHelper.BootPresetPicPath, fileName);
                                    NLogHelper.LogDebug("断网图片回读，开始下载");
                                    PlayControlService.Instance.GetFile(currentFullPath, remoteFullPath,
                                        (result) =>
                                        {
                                            if (result != null && result.IsSuccess)
                                            {
                                                NLogHelper.LogDebug("断网图片回读，下载断网图片成功");

                                                // The flag is set at once, but the bitmap appears
                                                // only after LoadImageAsync finishes decoding on
                                                // another thread. A failed download changes nothing,
                                                // so the flag stays false from the reset above.
                                                HasCustomizeImage = true;
                                                LoadImageAsync(currentFullPath);
                                            }
                                        });
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"断网图片回读，路径为空：");
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"断网图片回读，断网图片不存在");
                            }
                        }
                        else
                        {
                            NLogHelper.LogDebug($"断网图片回读，断网图片不存在");
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug($"断网图片回读，回读失败");
                    }
                });
            }
            else
            {
                NLogHelper.LogDebug($"断网图片能力集不支持");
            }
        }
        /// <summary>
        /// 传输断网图片
        /// </summary>
        /// <param name="currentFullPath"></param>
        private void SetOfflineImageRemotePath(string currentFullPath)
        {
            if (IsSupportCustomizeImage)
            {
                // The local copy's size in bytes goes to the device, which replies with the file
                // list that holds the upload location.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(currentFullPath);
                long size = fileInfo.Length;
                NLogHelper.LogDebug("断网图片下发，大小：" + size);
                PlayControlService.Instance.GetOffLineImagePath((int)size,
                    (rst) =>
                    {
                        if (rst != null && rst.IsSuccess)
                        {
                            FileList fileList = rst.Data;
                            if (fileList != null && fileList.customFileList != null && fileList.customFileList.Count > 0)
                            {
                                if (fileList.customFileList.Any(x => x.fileType == (int)OfflineFileType.Picture))
                                {
                                    NLogHelper.LogDebug("断网图片下发，远端路径存在");
                                    //断网图片
                                    string remotePath = fileList.customFileList
                                        .First(x => x.fileType == (int)OfflineFileType.Picture).uploadPath;
                                    // For NVR devices the local file path replaces the returned
                                    // upload directory, and the file name is still appended below.
                                    if (PlayControlService.Instance.DeviceModel.DeviceType == DeviceType.NVR)
                                    {
                                        remotePath = currentFullPath;
                                    }

                                    if (!string.IsNullOrEmpty(remotePath))
                                    {
                                        NLogHelper.LogDebug("断网图片下发，远端路径成功：" + remotePath);
                                        string fileName = Path.GetFileName(currentFullPath);
                                        string remoteFullPath = remotePath + "/" + fileName;
                                        NLogHelper.LogDebug("断网图片下发，远端全路径：" + remoteFullPath);
                                        PlayControlService.Instance.SetFile(currentFullPath, remoteFullPath,
                                            (result) =>
                                            {
                                                // Both outcomes are tracked with the local path and
                                                // the device's original message; the message is
                                                // empty when no result came back.
                                                var isOk = result != null && result.IsSuccess;
                                                TrackPc(TerminalControlOperationType.ClickOfflineImage,
                                                    isOk,
                                                    currentFullPath,
                                                    result?.OriginalMessage ?? "");
                                                // On success the flag is set, the local copy is
                                                // decoded for display, and the success message is
                                                // posted without waiting for the UI thread.
                                                if (isOk)
                                                {
                                                    NLogHelper.LogDebug("断网图片下发，成功:" + remoteFullPath);
                                                    HasCustomizeImage = true;
                                                    LoadImageAsync(currentFullPath);
                                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        ResultBox.Instance.ShowResult(
                                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetSucess"),
                                                            ResultType.Correct);
                                                    });
                                                }
                                                else
                                                {
                                                    // Every failure branch in this method clears both
                                                    // the flag and the bitmap and shows the same
                                                    // set-error message, so the screen never keeps a
                                                    // picture that the device did not accept.
                                                    NLogHelper.LogDebug("断网图片下发，路径为空");
                                                    HasCustomizeImage = false;
                                                    CustomizeImageBitMap = null;
                                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                    {
                                                        ResultBox.Instance.ShowResult(
                                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                                            ResultType.Error);
                                                    });
                                                }
                                            });
                                    }
                                    else
                                    {
                                        // An empty upload path after the NVR substitution lands
                                        // here.
                                        NLogHelper.LogDebug($"断网图片下发，路径为空");
                                        HasCustomizeImage = false;
                                        CustomizeImageBitMap = null;
                                        Application.Current.Dispatcher.InvokeAsync(() =>
                                        {
                                            ResultBox.Instance.ShowResult(
                                                ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                                ResultType.Error);
                                        });
                                    }
                                }
                                else
                                {
                                    // The list has entries, but none of them has the Picture file
                                    // type.
                                    NLogHelper.LogDebug($"断网图片下发，路径失败");
                                    HasCustomizeImage = false;
                                    CustomizeImageBitMap = null;
                                    Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                            ResultType.Error);
                                    });
                                }
                            }
                            else
                            {
                                // The reply carries no data, or its custom file list is null or
                                // empty.
                                NLogHelper.LogDebug($"断网图片下发，路径失败");
                                HasCustomizeImage = false;
                                CustomizeImageBitMap = null;
                                Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                        ResultType.Error);
                                });
                            }
                        }
                        else
                        {
                            // The request failed or returned no result.
                            NLogHelper.LogDebug($"断网图片下发，路径失败");
                            HasCustomizeImage = false;
                            CustomizeImageBitMap = null;
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource("TX_OfflinePictureSetError"),
                                    ResultType.Error);
                            });
                        }
                    });
            }
            else
            {
                // Without the capability nothing is sent and the user gets no message; only this
                // log entry is written.
                NLogHelper.LogDebug($"断网图片下发，能力集不支持");
            }
        }
        /// <summary>
        /// Decodes on a thread-pool thread so that file reading does not block the UI, then hands
        /// the frozen bitmap back to the UI thread.
        /// </summary>
        private void LoadImageAsync(string currentFullPath)
        {
            NLogHelper.LogDebug($"断网图片加载:{currentFullPath}");
            Task.Run(() =>
            {
                try
                {
                    // A missing file is only logged, and the bitmap keeps whatever value it had.
                    if (File.Exists(currentFullPath))
                    {
                        using (var fileStream = new FileStream(currentFullPath, System.IO.FileMode.Open, FileAccess.Read))
                        {
                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = fileStream;
                            // OnLoad makes EndInit read the whole stream into memory, so the
                            // bitmap stays usable after the using block closes the file; it must
                            // be set before EndInit to take effect.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.EndInit();
                            bitmapImage.Freeze(); // 必须Freeze以便跨线程使用

                            // 切回UI线程更新属性
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CustomizeImageBitMap = bitmapImage;
                            });
                        }
                    }
                    else
                    {
                        NLogHelper.LogDebug($"断网图片回读，文件不存在：{currentFullPath}");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged as a warning, so the flag can be true while the
                    // bitmap stays null.
                    NLogHelper.LogWarn($"加载图片时出错: {ex.Message}");
                }
            });
        }
        /// <summary>
        /// 设置渲染模式显示的多语言
        /// </summary>
        private void SetRenderModeDisplayMultiLanguage()
        {
            // Mvalue 0 and 1 get their localized names; any other value keeps its current text.
            foreach (var renderMode in RenderModeList)
            {
                renderMode.Member = renderMode.Mvalue switch
                {
                    0 => ResourceDictionaryManager.GetResource("ScreenCtl_OpenGL"),
                    1 => ResourceDictionaryManager.GetResource("ScreenCtl_SurfaceView"),
                    _ => renderMode.Member
                };
            }

            // The backing field is pointed at the list item with the same Mvalue without going
            // through the setter, and the change is raised by hand so bindings refresh; with no
            // selection or no match it becomes null.
            _selectedRenderMode = RenderModeList.FirstOrDefault(x => x.Mvalue == SelectedRenderMode?.Mvalue);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(SelectedRenderMode)));
        }
    }
}
