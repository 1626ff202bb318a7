/*
 * Moves a device's playback settings (screen rotation, preset image, startup logo, offline image
 * and U-disk program info) between the device and a local folder. Every device call goes through
 * the play-control repository. Its callback-style methods are wrapped in TaskCompletionSource
 * helpers, so ExportAsync and ImportAsync can await them one after another. Export reads each
 * setting into a PlayConfigItem and downloads the three images under fixed file names into the
 * export directory. Import looks for those same names, uploads the images it finds, then writes
 * each setting and records one SubItemImportResult per sub-item. Both directions, and
 * GetSubItemDefinitions, use the same fixed sub-item order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Protocol;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 播放配置处理器
    /// </summary>
    public class PlayConfigHandler : IConfigHandler
    {
        /// <summary>
        /// Taken from the device's DeviceControlRepositories in the constructor. Every device read,
        /// write, upload and download in this class goes through it with a null-conditional call.
        /// </summary>
        private IPlayControlRepository? _playControlRepository;

        // 各类图片的本地存储文件名（使用固定名称方便导入时查找和上传）
        private const string PresetImageFileName = "preset_image.png";
        /// <summary>
        /// Export writes images under these names into the export directory, and import looks for
        /// the same names in the import directory, so both sides must keep using one set of names.
        /// </summary>
        private const string StartingUpLogoFileName = "starting_up_logo.png";
        private const string OffLineImageFileName = "off_line_image.png";

        /// <summary>
        /// 一键配置图片存储目录
        /// </summary>
        private static string QuickConfigImageFolder => Path.Combine(CommonFolderHelper.ConfigFolder, "QuickConfigImages");

        /// <summary>
        /// Builds the repository set for the given device and keeps only its play-control
        /// repository, so each handler instance talks to the device it was constructed with.
        /// </summary>
        public PlayConfigHandler(DeviceModel device)
        {
            DeviceControlRepositories repositories = new DeviceControlRepositories(device);
            _playControlRepository = repositories.PlayControlRepository;

            // 确保存储目录存在
            if (!Directory.Exists(QuickConfigImageFolder))
            {
                Directory.CreateDirectory(QuickConfigImageFolder);
            }
        }

        /// <summary>
        /// 导出播放配置（从设备获取）
        /// </summary>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo>? progress, CancellationToken cancellationToken = default)
        {
            // A sub-item that cannot be read stays at its default on the returned item, so a
            // partial read still yields a PlayConfigItem; only an exception aborts the export.
            PlayConfigItem configItem = new PlayConfigItem();

            try
            {
                // 确保导出目录存在
                if (!string.IsNullOrEmpty(exportDirectory) && !Directory.Exists(exportDirectory))
                {
                    // An empty exportDirectory skips directory creation, and the download helpers
                    // then return without writing, so the export carries the settings but no image
                    // files.
                    Directory.CreateDirectory(exportDirectory);
                }

                // 从设备获取屏幕旋转
                ResultData<RotationData>? rotationResult = await GetRotationAsync();
                // A failed or empty read leaves Rotation unset, and ImportAsync skips rotation
                // entirely because it only acts on a non-null Rotation.
                if (rotationResult != null && rotationResult.IsSuccess && rotationResult.Data != null)
                {
                    configItem.Rotation = rotationResult.Data;
                }

                // 从设备获取预设图片
                ResultData<Brireria.Core.Device.Control.PlayControl.Model.PresetImage>? presetImageResult = await GetPresetImageAsync();
                if (presetImageResult != null && presetImageResult.IsSuccess && presetImageResult.Data != null)
                {
                    configItem.PresetImage = presetImageResult.Data;
                    // Replace removes every '/mnt' substring, not only a leading one:
                    // '/mnt/sdcard/a.png' becomes '/sdcard/a.png', while 'mnt/a.png' is left
                    // unchanged here and only gets a leading slash below. A null ImagePath makes
                    // Replace throw, and the outer catch then fails the whole export.
                    var imageInfo = presetImageResult.Data;
                    // 去掉路径中的 /mnt 前缀
                    imageInfo.ImagePath = imageInfo.ImagePath.Replace("/mnt", "");
                    // 确保路径以 / 开头
                    if (!imageInfo.ImagePath.StartsWith("/") && !imageInfo.ImagePath.StartsWith("\\"))
                    {
                        // Example: 'images/a.png' becomes '/images/a.png'; a path that already
                        // starts with a backslash is left as it is.
                        imageInfo.ImagePath = "/" + imageInfo.ImagePath;
                    }
                    // 从设备下载图片并保存到本地
                    if (!string.IsNullOrEmpty(presetImageResult.Data.ImagePath))
                    {
                        // Download errors are logged inside the helper and not thrown, so the
                        // export continues and PresetImage stays in the config even when no local
                        // file was written; import then sends those settings without uploading.
                        await DownloadAndSaveImageAsync(imageInfo.ImagePath, PresetImageFileName, exportDirectory);
                    }
                }

                // 从设备获取开机Logo配置
                ResultData<Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo>? logoResult = await GetStartingUpLogoConfigAsync();
                if (logoResult != null && logoResult.IsSuccess && logoResult.Data != null)
                {
                    configItem.StartingUpLogo = logoResult.Data;
                    // Unlike the preset image, the logo path keeps any /mnt prefix and only gets a
                    // leading slash when it lacks one.
                    var imageInfo = logoResult.Data;
                    // 开机Logo的默认路径不需要去掉 /mnt 前缀
                    if (!imageInfo.ImagePath.StartsWith("/") && !imageInfo.ImagePath.StartsWith("\\"))
                    {
                        imageInfo.ImagePath = "/" + imageInfo.ImagePath;
                    }
                    // 从设备下载图片并保存到本地
                    if (!string.IsNullOrEmpty(logoResult.Data.ImagePath))
                    {
                        // Saved as starting_up_logo.png, which is the file ImportAsync checks for
                        // before uploading a logo.
                        await DownloadAndSaveImageAsync(imageInfo.ImagePath, StartingUpLogoFileName, exportDirectory);
                    }
                }

                // 从设备获取断网图片配置
                ResultData<Brireria.Core.Device.Control.PlayControl.Model.FileList>? offLineInfoResult = await GetOffLineImageInfoAsync();
                if (offLineInfoResult != null && offLineInfoResult.IsSuccess && offLineInfoResult.Data != null)
                {
                    configItem.OffLineImage = offLineInfoResult.Data;

                    // 从 FileList.customFileList 中找到 fileType = 1 的图片路径
                    var imageFile = offLineInfoResult.Data.customFileList?.FirstOrDefault(x => x.fileType == 1);
                    if (imageFile != null && !string.IsNullOrEmpty(imageFile.filePath))
                    {
                        // The device path is used exactly as listed, without the prefix handling
                        // applied to the other two images, and the download goes through GetFile
                        // rather than the byte fetch.
                        await DownloadOffLineImageAsync(imageFile.filePath, OffLineImageFileName, exportDirectory);
                    }
                }

                // 从设备获取U盘节目配置并设置到configItem
                ResultData<StandAlonePlayManageInfo>? standAloneResult = await GetStandAlonePlayInfoAsync();
                if (standAloneResult != null && standAloneResult.IsSuccess && standAloneResult.Data != null)
                {
                    // The U-disk program info is kept as settings only; no file is exported for
                    // it.
                    configItem.UDiskProgram = standAloneResult.Data;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so the caller gets no partial PlayConfigItem
                // when any step throws; image download errors never reach here because the helpers
                // catch their own.
                NLogHelper.LogError($"导出播放配置失败: {ex.Message}", ex);
                throw;
            }

            return configItem;
        }

        /// <summary>
        /// 导入播放配置（设置到设备）
        /// </summary>
        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // A null configItem also fails this pattern test and gets the same ArgumentException.
            if (configItem is not PlayConfigItem playConfig)
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }

            // IsSuccess starts true and is cleared by any failed sub-item. Every attempted
            // sub-item adds its own entry, and a sub-item whose part of the config is null adds
            // nothing.
            ImportResult result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // Cancellation is checked only between sub-items, so a device call already in
                // progress finishes and its entry is recorded before the next check throws.
                cancellationToken.ThrowIfCancellationRequested();

                // 设置屏幕旋转
                try
                {
                    if (playConfig.Rotation != null)
                    {
                        // 先读取设备当前旋转值，仅在不同时才设置
                        var currentResult = await GetRotationAsync();
                        // If the current rotation cannot be read, no set is attempted and the item
                        // is reported as failed.
                        if (currentResult != null && currentResult.IsSuccess && currentResult.Data != null)
                        {
                            // A matching value is reported as success with no write to the device,
                            // so re-importing an unchanged rotation does not send a set call.
                            if (currentResult.Data.RotationValue != playConfig.Rotation.RotationValue)
                            {
                                var setResult = await SetRotationAsync(playConfig.Rotation.RotationValue);
                                if (setResult != null && setResult.IsSuccess)
                                {
                                    result.SubItemResults!.Add(new SubItemImportResult
                                    {
                                        SubKey = "rotation",
                                        DisplayName = "QuickConfig_Rotation",
                                        IsSuccess = true
                                    });
                                }
                                else
                                {
                                    result.IsSuccess = false;
                                    // DisplayName and ErrorMessage carry resource keys such as
                                    // QuickConfig_ErrSetFailed rather than translated text; in the
                                    // catch blocks ErrorMessage holds the exception message
                                    // instead.
                                    result.SubItemResults!.Add(new SubItemImportResult
                                    {
                                        SubKey = "rotation",
                                        DisplayName = "QuickConfig_Rotation",
                                        IsSuccess = false,
                                        ErrorMessage = "QuickConfig_ErrSetFailed"
                                    });
                                }
                            }
                            else
                            {
                                result.SubItemResults!.Add(new SubItemImportResult
                                {
                                    SubKey = "rotation",
                                    DisplayName = "QuickConfig_Rotation",
                                    IsSuccess = true
                                });
                            }
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "rotation",
                                DisplayName = "QuickConfig_Rotation",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from reading or setting rotation is confined to this sub-item,
                    // and the import moves on to the preset image.
                    result.IsSuccess = false;
                    result.SubItemResults!.Add(new SubItemImportResult
                    {
                        SubKey = "rotation",
                        DisplayName = "QuickConfig_Rotation",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 设置预设图片
                try
                {
                    if (playConfig.PresetImage != null)
                    {
                        // 如果本地有图片文件，先上传到设备
                        string srcPath = Path.Combine(importDirectory, PresetImageFileName);
                        // Without a local file, the exported PresetImage settings are sent
                        // unchanged, including the device path they were exported with.
                        if (File.Exists(srcPath))
                        {
                            // 上传图片到设备临时目录
                            string remotePath = "/sdcard/nova/viplex_terminal/uploadTemp/preset_image.png";
                            
                            // The config is pointed at the upload path before the upload.
                            // A failed upload throws, so SetPresetImageAsync is not called
                            // with this path and the item is recorded as failed.
                            playConfig.PresetImage.ImagePath = remotePath;
                            playConfig.PresetImage.ImageName = PresetImageFileName;
                            // Uploading a local image always enables the preset image, whatever
                            // ImageEnable held in the exported config.
                            playConfig.PresetImage.ImageEnable = true;
                            
                            if (!await TryUploadImageAsync(srcPath, remotePath))
                            {
                                // The message is the resource key itself, so the catch below
                                // records QuickConfig_ErrSetFailed just as a rejected set call
                                // would.
                                throw new InvalidOperationException("QuickConfig_ErrSetFailed");
                            }
                        }

                        // Sent whether or not an upload took place; only this call's IsSuccess
                        // decides the entry when no exception was thrown.
                        var presetImageResult = await SetPresetImageAsync(playConfig.PresetImage);
                        if (presetImageResult != null && presetImageResult.IsSuccess)
                        {
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "presetImage",
                                DisplayName = "QuickConfig_PresetImage",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "presetImage",
                                DisplayName = "QuickConfig_PresetImage",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults!.Add(new SubItemImportResult
                    {
                        SubKey = "presetImage",
                        DisplayName = "QuickConfig_PresetImage",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 设置开机Logo配置
                try
                {
                    if (playConfig.StartingUpLogo != null)
                    {
                        // 如果本地有图片文件，先上传到设备
                        string srcPath = Path.Combine(importDirectory, StartingUpLogoFileName);
                        if (File.Exists(srcPath))
                        {
                            // Uses the same upload temp directory as the preset image. Enable is
                            // forced true only when a local logo file is being uploaded.
                            string remotePath = "/sdcard/nova/viplex_terminal/uploadTemp/starting_up_logo.png";
                            playConfig.StartingUpLogo.ImagePath = remotePath;
                            playConfig.StartingUpLogo.ImageName = StartingUpLogoFileName;
                            playConfig.StartingUpLogo.Enable = true;
                            // UploadImageAsync logs upload failures and returns normally, so the
                            // outcome of this sub-item depends only on the SetStartingUpLogoAsync
                            // call that follows.
                            await UploadImageAsync(srcPath, remotePath);
                        }

                        var logoResult = await SetStartingUpLogoAsync(playConfig.StartingUpLogo);
                        if (logoResult != null && logoResult.IsSuccess)
                        {
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "startingUpLogo",
                                DisplayName = "QuickConfig_StartingUpLogo",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "startingUpLogo",
                                DisplayName = "QuickConfig_StartingUpLogo",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults!.Add(new SubItemImportResult
                    {
                        SubKey = "startingUpLogo",
                        DisplayName = "QuickConfig_StartingUpLogo",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 设置断网图片配置
                try
                {
                    if (playConfig.OffLineImage != null)
                    {
                        // 如果本地有图片文件，先上传到设备
                        string localImagePath = Path.Combine(importDirectory, OffLineImageFileName);
                        // True when there is no local file, so an offline image without an
                        // exported file counts as success with no device call. When the file
                        // exists, this becomes true only after a successful upload.
                        bool uploadOk = !File.Exists(localImagePath);
                        if (File.Exists(localImagePath))
                        {
                            // 获取文件大小
                            var fileInfo = new FileInfo(localImagePath);
                            // The byte length is handed to GetOffLineImagePath to request an
                            // upload location for a file of that size.
                            int fileSize = (int)fileInfo.Length;

                            // 获取断网图片上传路径
                            var offLineImagePathResult = await GetOffLineImagePathAsync(fileSize);
                            if (offLineImagePathResult != null && offLineImagePathResult.IsSuccess && offLineImagePathResult.Data != null)
                            {
                                // 从 customFileList 中找到 fileType = 1 的图片路径
                                var imageFile = offLineImagePathResult.Data.customFileList?.FirstOrDefault(x => x.fileType == 1);
                                // A failed lookup, no fileType 1 entry or an empty uploadPath
                                // leaves uploadOk false, which fails the item below.
                                if (imageFile != null && !string.IsNullOrEmpty(imageFile.uploadPath))
                                {
                                    // 拼接完整的上传路径（文件路径 + 文件名）
                                    string fileName = Path.GetFileName(localImagePath);
                                    // Example: an uploadPath of '/data/offline' with this file
                                    // gives '/data/offline/off_line_image.png'.
                                    string remotePath = imageFile.uploadPath + "/" + fileName;
                                    
                                    // 上传图片文件
                                    uploadOk = await TryUploadImageAsync(localImagePath, remotePath);
                                  
                                }
                            }
                        }

                        if (!uploadOk)
                        {
                            // Thrown with the resource key as its message, so the catch records
                            // the failure in the same form as the other sub-items.
                            throw new InvalidOperationException("QuickConfig_ErrSetFailed");
                        }

                        // No set call is made for the offline image; this item only uploads the
                        // file. It is reported as failed when the path lookup or the upload fails.
                        result.SubItemResults!.Add(new SubItemImportResult
                        {
                            SubKey = "offLineImage",
                            DisplayName = "QuickConfig_OffLineImage",
                            IsSuccess = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults!.Add(new SubItemImportResult
                    {
                        SubKey = "offLineImage",
                        DisplayName = "QuickConfig_OffLineImage",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 设置U盘节目配置
                try
                {
                    if (playConfig.UDiskProgram != null)
                    {
                        // The U-disk program info is written back as exported, with no comparison
                        // against the device's current value as is done for rotation.
                        var result_standAlone = await SetStandAlonePlayInfoAsync(playConfig.UDiskProgram);
                        if (result_standAlone != null && result_standAlone.IsSuccess)
                        {
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "uDiskProgram",
                                DisplayName = "QuickConfig_UDiskProgram",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults!.Add(new SubItemImportResult
                            {
                                SubKey = "uDiskProgram",
                                DisplayName = "QuickConfig_UDiskProgram",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is the last sub-item entry; the overall result is still
                    // returned rather than thrown.
                    result.IsSuccess = false;
                    result.SubItemResults!.Add(new SubItemImportResult
                    {
                        SubKey = "uDiskProgram",
                        DisplayName = "QuickConfig_UDiskProgram",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown, so the caller sees the exception instead of a result,
                // and entries for sub-items already finished are not returned.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions that reach here are logged and turned into a failed result with
                // a top-level ErrorMessage, keeping any sub-item entries already added.
                NLogHelper.LogError($"导入播放配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 验证配置是否可以应用到设备（播放项总是可以应用）
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            return true;
        }

        /// <summary>
        /// 获取所有子项定义
        /// </summary>
        /// <returns></returns>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // SubKey and DisplayName values match those ImportAsync writes into
            // SubItemImportResult, and the order follows the import order, so adding a sub-item
            // means updating both places.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "rotation", DisplayName = "QuickConfig_Rotation" },
                new ConfigSubItemDefinition { SubKey = "presetImage", DisplayName = "QuickConfig_PresetImage" },
                new ConfigSubItemDefinition { SubKey = "startingUpLogo", DisplayName = "QuickConfig_StartingUpLogo" },
                new ConfigSubItemDefinition { SubKey = "offLineImage", DisplayName = "QuickConfig_OffLineImage" },
                new ConfigSubItemDefinition { SubKey = "uDiskProgram", DisplayName = "QuickConfig_UDiskProgram" }
            };
        }

        /// <summary>
        /// 获取屏幕旋转
        /// </summary>
        private Task<ResultData<RotationData>?> GetRotationAsync()
        {
            // The task completes when the repository invokes the callback, possibly on another
            // thread; SetResult throws InvalidOperationException if the same callback ever runs a
            // second time.
            var tcs = new TaskCompletionSource<ResultData<RotationData>?>();

            _playControlRepository?.ReadRotation(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置屏幕旋转
        /// </summary>
        private Task<ResultData<RotationData>?> SetRotationAsync(int rotationValue)
        {
            var tcs = new TaskCompletionSource<ResultData<RotationData>?>();

            // Same callback-to-task pattern as GetRotationAsync. ImportAsync checks only IsSuccess
            // on the returned data.
            _playControlRepository?.SetRotation(rotationValue, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 获取预设图片
        /// </summary>
        private Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.PresetImage>?> GetPresetImageAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.PresetImage>?>();

            // Its result feeds ExportAsync, which adjusts ImagePath before downloading the image.
            _playControlRepository?.GetPresetImage(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置预设图片
        /// </summary>
        private async Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.PresetImage>?> SetPresetImageAsync(Brireria.Core.Device.Control.PlayControl.Model.PresetImage presetImage)
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.PresetImage>?>();

            // ImportAsync passes the PresetImage it may have redirected to the upload temp path,
            // so the device receives whichever path is current at this point.
            _playControlRepository?.SetPresetImage(presetImage, result =>
            {
                tcs.SetResult(result);
            });

            return await tcs.Task;
        }

        /// <summary>
        /// 获取开机Logo配置
        /// </summary>
        private Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo>?> GetStartingUpLogoConfigAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo>?>();

            // ExportAsync stores the returned info and downloads the image at its ImagePath.
            _playControlRepository?.GetStartingUpLogoConfig(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置开机Logo配置
        /// </summary>
        private Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo>?> SetStartingUpLogoAsync(Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo logoInfo)
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.StartingUpLogoManageInfo>?>();

            // Receives the logo info as exported, or redirected to the upload temp path when a
            // local logo file exists.
            _playControlRepository?.SetStartingUpLogo(logoInfo, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 获取断网图片配置
        /// </summary>
        private Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.FileList>?> GetOffLineImageInfoAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.FileList>?>();

            // The returned FileList is both stored in the config and searched for the fileType 1
            // entry to download.
            _playControlRepository?.GetOffLineImageInfo(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        #region U盘节目配置相关方法

        /// <summary>
        /// 获取U盘节目配置
        /// </summary>
        private Task<ResultData<StandAlonePlayManageInfo>?> GetStandAlonePlayInfoAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<StandAlonePlayManageInfo>?>();

            // Only read during export; the result is stored as-is in UDiskProgram.
            _playControlRepository?.GetStandAlonePlayInfo(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置U盘节目配置
        /// </summary>
        private Task<ResultData<StandAlonePlayManageInfo>?> SetStandAlonePlayInfoAsync(StandAlonePlayManageInfo config)
        {
            var tcs = new TaskCompletionSource<ResultData<StandAlonePlayManageInfo>?>();

            // Its IsSuccess alone decides the uDiskProgram entry in ImportAsync.
            _playControlRepository?.SetStandAlonePlayInfo(config, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        #endregion

        #region 断网图片下载相关方法

        /// <summary>
        /// 将断网图片下载保存到本地
        /// </summary>
        /// <param name="deviceImagePath">设备上的图片路径（完整路径，从 FileList.customFileList 中获取）</param>
        /// <param name="localFileName">本地保存的文件名</param>
        /// <param name="targetDirectory">本地目标目录</param>
        private async Task DownloadOffLineImageAsync(string deviceImagePath, string localFileName, string targetDirectory)
        {
            // Returns quietly when any argument is empty, such as an empty export directory, so no
            // file is written and nothing is reported to the caller.
            if (string.IsNullOrEmpty(deviceImagePath) || string.IsNullOrEmpty(localFileName) || string.IsNullOrEmpty(targetDirectory))
            {
                return;
            }

            try
            {
                string localPath = Path.Combine(targetDirectory, localFileName);

                // 如果文件已存在则先删除，避免 FileStream 因 OpenOrCreate 模式写入旧文件中间位置时不截断导致文件损坏
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                // 使用 GetFile 方法通过设备路径下载图片
                var tcs = new TaskCompletionSource<ResultData<GatewayFilePath>>();

                // GetFile writes the device file to localPath itself; the callback only reports
                // the outcome, and no progress callback is passed.
                _playControlRepository?.GetFile(localPath, deviceImagePath, result =>
                {
                    tcs.SetResult(result);
                }, (HttpProgressCallback?)null);

                var fileResult = await tcs.Task;

                if (fileResult != null && fileResult.IsSuccess)
                {
                    NLogHelper.LogDebug($"断网图片下载成功: {deviceImagePath} -> {localPath}");
                }
                else
                {
                    // Failure is logged only at debug level and not raised, so ExportAsync cannot
                    // tell that the offline image file is missing.
                    NLogHelper.LogDebug($"断网图片下载失败: {deviceImagePath}, 错误: {fileResult?.Message}");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"下载断网图片失败: {deviceImagePath}, 错误: {ex.Message}", ex);
            }
        }

        #endregion

        #region 断网图片上传路径相关方法

        /// <summary>
        /// 获取断网图片上传路径
        /// </summary>
        private async Task<ResultData<Brireria.Core.Device.Control.PlayControl.Model.FileList>?> GetOffLineImagePathAsync(int fileSize)
        {
            var tcs = new TaskCompletionSource<ResultData<Brireria.Core.Device.Control.PlayControl.Model.FileList>?>();

            // fileSize is the byte length of the local image, as measured in ImportAsync.
            _playControlRepository?.GetOffLineImagePath(fileSize, result =>
            {
                tcs.SetResult(result);
            });

            return await tcs.Task;
        }

        #endregion

        #region 图片下载上传相关方法

        /// <summary>
        /// 从设备下载图片并保存到本地
        /// </summary>
        /// <param name="deviceImagePath">设备上的图片路径</param>
        /// <param name="localFileName">本地保存的文件名</param>
        /// <param name="targetDirectory">本地目标目录</param>
        private async Task DownloadAndSaveImageAsync(string deviceImagePath, string localFileName, string targetDirectory)
        {
            if (string.IsNullOrEmpty(deviceImagePath) || string.IsNullOrEmpty(localFileName) || string.IsNullOrEmpty(targetDirectory))
            {
                return;
            }

            try
            {
                string localPath = Path.Combine(targetDirectory, localFileName);

                // 如果文件已存在则先删除，避免 FileStream 因 OpenOrCreate 模式写入旧文件中间位置时不截断导致文件损坏
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }

                // 使用 GetScreenShotStreamAsync 下载图片
                var tcs = new TaskCompletionSource<byte[]?>();

                // The image arrives as bytes through GetScreenShotStreamAsync and is written here,
                // unlike the offline image, which GetFile writes directly to disk.
                _playControlRepository?.GetScreenShotStreamAsync(deviceImagePath, result =>
                {
                    tcs.SetResult(result);
                });

                byte[]? imageData = await tcs.Task;

                // A null or zero-length response writes nothing. Because the old file was deleted
                // first, no stale image from an earlier export is left under this name.
                if (imageData != null && imageData.Length > 0)
                {
                    // 直接写入文件
                    await System.IO.File.WriteAllBytesAsync(localPath, imageData);
                    NLogHelper.LogDebug($"图片下载成功: {deviceImagePath} -> {localPath}");
                }
                else
                {
                    NLogHelper.LogDebug($"图片下载失败，数据为空: {deviceImagePath}");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"下载图片失败: {deviceImagePath}, 错误: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 上传本地图片到设备
        /// </summary>
        /// <param name="localImagePath">本地图片路径</param>
        /// <param name="remoteImagePath">设备上的目标路径</param>
        private async Task UploadImageAsync(string localImagePath, string remoteImagePath)
        {
            // Empty paths and a missing local file return quietly, and the caller is never told
            // whether the upload happened, unlike with TryUploadImageAsync.
            if (string.IsNullOrEmpty(localImagePath) || string.IsNullOrEmpty(remoteImagePath))
            {
                return;
            }

            // 检查本地文件是否存在
            if (!File.Exists(localImagePath))
            {
                NLogHelper.LogDebug($"本地图片文件不存在: {localImagePath}");
                return;
            }

            try
            {
                // 使用 SetFile 方法上传图片到设备
                var tcs = new TaskCompletionSource<ResultData<GatewayFilePath>>();
                
                // Upload errors reported through the callback are only logged below, and
                // exceptions are caught further down, so this method always completes normally
                // once the callback fires.
                _playControlRepository?.SetFile(localImagePath, remoteImagePath, (ResultData<GatewayFilePath> result) =>
                {
                    tcs.SetResult(result);
                }, (HttpProgressCallback?)null);

                var uploadResult = await tcs.Task;

                if (uploadResult != null && uploadResult.IsSuccess)
                {
                    NLogHelper.LogDebug($"图片上传成功: {localImagePath} -> {remoteImagePath}");
                }
                else
                {
                    NLogHelper.LogDebug($"图片上传失败: {localImagePath} -> {remoteImagePath}, 错误: {uploadResult?.Message}");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"上传图片失败: {localImagePath}, 错误: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 上传本地图片到设备并返回是否成功
        /// </summary>
        private async Task<bool> TryUploadImageAsync(string localImagePath, string remoteImagePath)
        {
            // Same upload call as UploadImageAsync, but it returns the outcome and catches
            // nothing, so a throwing SetFile reaches the caller's per-item catch.
            var tcs = new TaskCompletionSource<ResultData<GatewayFilePath>>();

            _playControlRepository?.SetFile(localImagePath, remoteImagePath, (ResultData<GatewayFilePath> result) =>
            {
                tcs.SetResult(result);
            }, (HttpProgressCallback?)null);

            var uploadResult = await tcs.Task;

            // A null result counts as failure, so callers treat a missing response the same as a
            // rejected upload.
            if (uploadResult == null || !uploadResult.IsSuccess)
            {
                NLogHelper.LogDebug($"图片上传失败: {localImagePath} -> {remoteImagePath}, 错误: {uploadResult?.Message}");
                return false;
            }

            NLogHelper.LogDebug($"图片上传成功: {localImagePath} -> {remoteImagePath}");
            return true;
        }

        #endregion
    }
}
