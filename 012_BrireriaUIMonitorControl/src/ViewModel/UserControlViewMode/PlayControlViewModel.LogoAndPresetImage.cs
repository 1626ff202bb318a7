/*
 * Lets the user pick a local JPG or PNG as the device's startup logo or preset picture, shows a
 * preview, and pushes the picture to the device; it also reads the current preset picture back
 * from the device. The startup logo and, on devices that support it, the preset picture both use
 * two steps: SetFile uploads the file to a device path, and only a successful upload leads to the
 * settings call that refers to that path. A successful apply stores a JSON clone in a backup
 * field, and later selections compare against it to skip re-applying the same file name. Devices
 * without preset-picture support but with backup/preset-program support get a one-zone playlist
 * wrapping the image instead, published on a background task. Apply results go to tracking,
 * NotifyPlaySettingsApplyCompleted and the result box, and code -1004 selects the timeout message.
 */
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using brireria.Core.Device.Protocol;
using Brireria.Core.Program.Publish;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;
namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PlayControlViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// 设置开机LOGO
        /// </summary>
        private void SetIsBootAnimation()
        {
            // Does nothing until OnSelectPicture has stored a local path in LogoImagePath.
            if (!string.IsNullOrEmpty(LogoImagePath))
            {
                NLogHelper.LogDebug("上传开机LOGO开始:");
                // 设备路径
                StartingUpLogo.ImagePath = Path.Combine(RemoteLogoImagePath, LogoImageName).Replace("\\", "/").Replace("\0", "");
                // The device path above joins RemoteLogoImagePath with the file name, turns
                // backslashes into forward slashes and strips NUL characters, so a joined
                // "dir\logo.png" becomes "dir/logo.png".
                StartingUpLogo.ResolutionWidth = LogoImageWidth;
                StartingUpLogo.ResolutionHeight = LogoImageHeight;
                StartingUpLogo.ImageName = LogoImageName;
                StartingUpLogo.Enable = true;
                // The button is disabled and spinning for the whole upload-then-apply chain; the
                // callbacks below stop the spinner.
                IsBaseBtnEnabled = false;
                IsBaseBtnRotating = true;
                if (File.Exists(LogoImagePath))
                {
                    //推送设备开机图片
                    PlayControlService.Instance.SetFile(LogoImagePath, StartingUpLogo.ImagePath, (result) =>
                    {
                        // The file must reach the device before the settings that point at
                        // StartingUpLogo.ImagePath are sent; a null result counts as a failed
                        // upload.
                        if (result != null && result.IsSuccess)
                        {
                            NLogHelper.LogDebug("上传开机LOGO图片成功:");
                            PlayControlService.Instance.SetStartingUpLogo(StartingUpLogo, (reply) =>
                            {
                                IsBaseBtnRotating = false;
                                // A null reply is treated the same as an unsuccessful one.
                                var isSuccess = reply != null && reply.IsSuccess;

                                // The tracking record gets the operation type, the outcome, the
                                // file name and the device's raw message, or an empty string when
                                // there is none.
                                TrackPc(TerminalControlOperationType.ClickBootLogo, isSuccess, LogoImageName, reply?.OriginalMessage ?? string.Empty);
                                NotifyPlaySettingsApplyCompleted(isSuccess, reply?.OriginalMessage ?? string.Empty);

                                // On success the clone in StartingUpLogoBack becomes the reference
                                // that OnSelectPicture compares file names against, so picking the
                                // same name again only updates the preview.
                                if (isSuccess)
                                {
                                    //备份信息保存
                                    StartingUpLogoBack = CloneByJson(StartingUpLogo);
                                    NLogHelper.LogDebug("设置开机LOGO成功:");
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                                }
                                else
                                {
                                    NLogHelper.LogDebug("设置开机LOGO失败:");
                                    // Only a failed apply re-enables the button so that the user
                                    // can try again.
                                    IsBaseBtnEnabled = true;
                                    // Code -1004 selects the timeout message; any other code,
                                    // including a null reply, selects the generic error-code
                                    // message.
                                    if (reply?.Code == -1004)
                                    {
                                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                    }
                                    else
                                    {
                                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                    }
                                }
                            });
                        }
                        else
                        {
                            // A failed upload skips the settings call entirely, so the device
                            // settings are left unchanged.
                            NLogHelper.LogError("上传开机LOGO图片失败:");

                            // When the upload fails, the rotation stops but IsBaseBtnEnabled stays
                            // false, because it was cleared above and this branch never restores it.
                            IsBaseBtnRotating = false;
                            NotifyPlaySettingsApplyCompleted(false, result?.OriginalMessage ?? string.Empty);
                        }
                    });
                }
            }
        }

        private bool IsImagePath(string imagePath)
        {
            // The extension check ignores case: "LOGO.PNG" gives ".png" and returns true, while
            // ".jpeg" or ".bmp" returns false. Path.GetExtension returns null for a null path, so
            // ToLowerInvariant needs a non-null argument.
            var suffix = Path.GetExtension(imagePath).ToLowerInvariant();
            return suffix == ".jpg" || suffix == ".png";
        }

        /// <summary>
        /// Returns a separate copy of the given object through a JSON round trip.
        /// </summary>
        private static T CloneByJson<T>(T source)
        {
            // Serializes to JSON and deserializes into a new instance, so only the members
            // Json.NET writes are carried over; a null source round-trips through "null" back to
            // null.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// 选择图片
        /// </summary>
        public ICommand SelectPicture => new DelegateCommand<object>(OnSelectPicture, (arg) => true);
        /// <summary>
        /// 选择图片
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectPicture(object obj)
        {
            // 创建文件对话框
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // RestoreDirectory puts the process working directory back after the dialog closes.
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false; // 禁止多选
            // The filter narrows what the dialog lists by pattern only; the content is first
            // checked when Image.FromFile decodes it below.
            openFileDialog.Filter = "(*.jpg, *.png)|*.jpg;*.png"; // 设置文件过滤器
            // Cancelling the dialog leaves every field unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                // The image is opened only to read its dimensions and is disposed at the end of
                // the block; a file that cannot be decoded makes Image.FromFile throw before any
                // field is set.
                using (var image = Image.FromFile(filePath))
                {
                    LogoImagePath = filePath;
                    LogoImageName = Path.GetFileName(filePath);
                    LogoImageHeight = image.Height;
                    LogoImageWidth = image.Width;
                    NLogHelper.LogDebug("选择图片成功:" + LogoImageName);
                    // The preview comes from a second Bitmap decoded from the same file and is
                    // re-encoded as PNG by ConvertBitmapToBitmapImage.
                    LogoImage = ConvertBitmapToBitmapImage(new Bitmap(filePath));
                    // An upload starts only when three conditions hold: the device supports a boot
                    // animation, the name differs from the last applied backup (a null backup
                    // always differs from a non-null name), and the name is not the default logo
                    // name. For example, re-picking "a.png" while the backup holds "a.png" only
                    // refreshes the preview.
                    if (IsSupportBootAnimation)
                    {
                        if (LogoImageName != StartingUpLogoBack?.ImageName)
                        {
                            if (DefaultlogoImageName != LogoImageName)
                            {
                                SetIsBootAnimation();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bitmap转换BitmapImage方法
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                // The bitmap is re-encoded as PNG into memory whatever its source format was.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream position at the end, so it is rewound; otherwise the
                // decoder would find no data.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad makes EndInit read all pixels immediately, so the image stays usable
                // after the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
        /// <summary>
        /// 选择预置图片
        /// </summary>
        public ICommand SelectPicturePreset => new DelegateCommand<object>(OnSelectPicturePreset, (arg) => true);
        /// <summary>
        /// 选择预置图片
        /// </summary>
        /// <param name="obj"></param>
        public void OnSelectPicturePreset(object obj)
        {
            // 创建文件对话框
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false; // 禁止多选
            openFileDialog.Filter = "(*.jpg, *.png)|*.jpg;*.png"; // 设置文件过滤器
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePic = openFileDialog.FileName;
                // The size limit applies only on the playlist route, which is used when the device
                // lacks preset-picture support but supports backup/preset programs. Files larger
                // than 1 * 1024 * 1024 = 1,048,576 bytes are rejected: 1,048,577 bytes fails and
                // exactly 1,048,576 passes.
                if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram)
                {
                    if (!string.IsNullOrEmpty(filePic))
                    {
                        if (FileManager.GetFileSizeByFilePath(filePic) > (1 * 1024 * 1024))
                        {
                            // The rejection message is shown on the UI dispatcher, and the outer
                            // return leaves the method before any preset field changes.
                            TaskAsyncHelper.ToUiDispatcher(() =>
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("TX_PresetPictureError"), ResultType.Failed);
                                return;
                            });
                            NLogHelper.LogError("图片文件过大，请重新选择图片");
                            return;
                        }
                    }
                }
                // As with the startup logo, the image is decoded only for its size; an unreadable
                // file throws here before any field is set.
                using (var image = Image.FromFile(filePic))
                {
                    LogoPresetImagePath = filePic;
                    LogoPresetImageName = Path.GetFileName(filePic);
                    // The extension keeps its leading dot and original case, for example ".PNG".
                    LogoPresetImageExtension = Path.GetExtension(filePic);
                    LogoPresetImageHeight = image.Height;
                    LogoPresetImageWidth = image.Width;
                    NLogHelper.LogDebug("选择图片成功:" + LogoImageName);
                    LogoPresetImage = ConvertBitmapToBitmapImage(new Bitmap(filePic));
                    // When the device supports preset pictures, the picture is uploaded directly;
                    // otherwise, when backup/preset programs are supported, it is published as a
                    // playlist. When neither holds, the selection only updates the preview.
                    if (IsSupportPresetPicture)
                    {
                        // Re-selecting the currently applied preset name skips the upload.
                        if (LogoPresetImageName != PresetImageLogoBack?.ImageName)
                        {
                            SetPresetLOGO();
                        }
                    }
                    else if (!IsSupportPresetPicture && IsSupportBackupsAndPresetProgram)
                    {
                        // On the playlist route there is no comparison against a backup, so each
                        // accepted selection publishes again.
                        if (!string.IsNullOrEmpty(LogoPresetImagePath))
                        {
                            //根据选择的图片生成计划表(异步)
                            ConfigurationPresetScreen(LogoPresetImagePath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 设置为预置开机画面
        /// </summary>
        private void ConfigurationPresetScreen(string mediaPath)
        {
            // The MD5 hash and size are computed synchronously from the local file on the calling
            // thread.
            FileInfo fileInfo = new FileInfo
            {
                Path = mediaPath,
                MD5 = FileManager.GetMD5WithFilePath(mediaPath),
                FileSize = FileManager.GetFileSizeByFilePath(mediaPath),
            };
            // The media name is the MD5 hash followed by the text after the path's last dot. For
            // example, hash "ab12" and "C:\pics\logo.png" give "ab12.png", which is used as both
            // thumbnail and url below.
            var md5 = $"{fileInfo.MD5}.{mediaPath.Split('.').Last()}";

            // The playlist is serialized once, before the background task starts. It describes one
            // program with one schedule entry and one page. That page has one full-canvas zone
            // holding one media element, which points at mediaPath; every other value is a fixed
            // literal.
            var playListModel = JsonConvert.SerializeObject(new
            {
                content = new[]
                   {
                          new
                          {
                              // The schedule is fixed and does not depend on the chosen picture.
                              scheduleList = new[]
                              {
                                  new
                                  {
                                      startTime = "2023-03-11T00:00:00Z+08:00",
                                      endTime = "4012-1-1T24:00:00Z+08:00",
                                      isAllDay = false,
                                      cronList = new[] { "0 0 0 ? * 1,2,3,4,5,6,7" }
                                  }
                              },
                              page = new
                              {
                                  labelList = Array.Empty<string>(),
                                  zoneList = new[]
                                  {
                                      new
                                      {
                                          // The outer zone and the inner media element both span
                                          // the whole canvas, from 0% offsets at 100% width and
                                          // height.
                                          size = new
                                          {
                                              x = "0%",
                                              y = "0%",
                                              width = "100%",
                                              height = "100%"
                                          },
                                          zoneConfig = new
                                          {
                                              zone = new[]
                                              {
                                                  new
                                                  {
                                                      size = new
                                                      {
                                                          x = "0%",
                                                          y = "0%",
                                                          width = "100%",
                                                          height = "100%"
                                                      },
                                                      audioVolume = new { min = 0, max = 1000 },
                                                      brightness = new { min = 0, max = 0 },
                                                      canvasOptions = new
                                                      {
                                                          canImport = new
                                                          {
                                                              channel = 4,
                                                              flipChannel = true
                                                          },
                                                          fillColor = "#FF008000",
                                                          mediaFit = 1,
                                                          outlineColor = "#FFFF0000",
                                                          outlineSize = 0,
                                                          padding = 0,
                                                          photoBackground = new
                                                          {
                                                              duration = 60,
                                                              direction = "CLOCK_WISE",
                                                              enablePhotoBackground = false,
                                                              maxfps = "10",
                                                              enableDynamiculMode = false
                                                          },
                                                          subtitleOptions = new
                                                          {
                                                              color = "ORDER",
                                                              data = Array.Empty<string>()
                                                          }
                                                      },
                                                      elementList = Array.Empty<string>(),
                                                      height = 36195,
                                                      mediaPath = mediaPath,
                                                      playMode = 1,
                                                      thumbnail = md5,
                                                      url = md5,
                                                      snapshotSyncing = false,
                                                      subtitleEnable = "PICTURE",
                                                      targetPlayTimes = 10,
                                                      type = 1,
                                                      version = 0,
                                                      controlId = "a9066309-240c-4a66-ac58-f76f9e4dbfa2"
                                                  }
                                              }
                                          }
                                      }
                                  },
                                  updateVersion = Array.Empty<string>(),
                                  zoneName = "页面1",
                                  zoneVersion = 0,
                                  zoneId = "7f3c1921-8252-4dd7-9beb-f75b320c2295"
                              },
                              loopType = "预置场景",
                              signEnable = false,
                              solutionType = 0,
                              signPolicy = 1,
                              updated = 0,
                              uuid = "bbc1fb87-09d9-4997-9dc8-5fd7269e0575"
                          }
                      },
                uuid = "5a8355f5-e2c3-4e29-af03-a0dad0ecb479",
                canvasWidth = 512d,
                canvasHeight = 512d,
                excludeInfos = "",
                name = "新建节目20230311163611",
                playMode = "ORDER",
                repeatPattern = 0
            });
            // Publishing runs on a background task so that the dialog handler returns without
            // waiting for the transfer.
            TaskAsyncHelper.RunAsync(() => 
            {
                //组建下发节目单数据
                string playlistjson = playListModel;
                //设备sn
                string deviceSn = PlayControlService.Instance.DeviceModel.Sn;
                //下发进度
                ProgressCallback callback = (taskStatus, progress) =>
                {
                    //可返回节目下发状态和进度值
                    NLogHelper.LogDebug("预置图片下发中");
                };
                //开始下发
                Brireria.Core.Program.Publish.Publish.PublishPlaylist(playlistjson, deviceSn, null, callback, (ResultData<string> resultData) =>
                {
                    // Result handling is moved to the UI dispatcher before it touches the result
                    // box and the apply-completed notification.
                    TaskAsyncHelper.ToUiDispatcher(() =>
                              {
                                  if (resultData.IsSuccess)
                                  {
                                      NLogHelper.LogDebug("PublishTaskExecutor TaskId=执行【成功】。");

                                      ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                                      // Success is reported without a message, and failure passes
                                      // the device's original message; the base button flags are
                                      // not touched on this route.
                                      NotifyPlaySettingsApplyCompleted(true);
                                  }
                                  else
                                  {
                                      NLogHelper.LogDebug("PublishTaskExecutor TaskId=执行【失败】。");
                                      NotifyPlaySettingsApplyCompleted(false, resultData?.OriginalMessage ?? string.Empty);
                                      //错误提示
                                      if (resultData?.Code == -1004)
                                      {
                                          // As on the direct routes, code -1004 selects the
                                          // timeout text and any other failure selects the
                                          // error-code text.
                                          ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                      }
                                      else
                                      {
                                          ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                      }
                                  }
                                  return;
                              });
                }, SolutionType.OwnSolution);
            });
        }

        /// <summary>
        /// 设置预置图片
        /// </summary>
        private void SetPresetLOGO()
        {
            // Follows the same upload-then-apply chain as SetIsBootAnimation, but with
            // RemoteLogoPresetImagePath, SetPresetImage and the preset fields, which use
            // ImageWidth, ImageHeight and ImageEnable.
            NLogHelper.LogDebug("上传预置图片开始:");

            // 设备路径
            PresetImageLogo.ImagePath = Path.Combine(RemoteLogoPresetImagePath, LogoPresetImageName).Replace("\\", "/").Replace("\0", "");
            PresetImageLogo.ImageWidth = LogoPresetImageWidth;
            PresetImageLogo.ImageHeight = LogoPresetImageHeight;
            PresetImageLogo.ImageName = LogoPresetImageName;
            PresetImageLogo.ImageEnable = true;
            // The button stays disabled and spinning until one of the callbacks below runs.
            IsBaseBtnEnabled = false;
            IsBaseBtnRotating = true;
            if (File.Exists(LogoPresetImagePath))
            {
                // 上传图片保存路径
                PlayControlService.Instance.SetFile(LogoPresetImagePath, PresetImageLogo.ImagePath, (result) =>
                {
                    // The preset settings are sent only after the file exists on the device at
                    // PresetImageLogo.ImagePath.
                    if (result != null && result.IsSuccess)
                    {
                        NLogHelper.LogDebug("上传预置图片成功:");
                        PlayControlService.Instance.SetPresetImage(PresetImageLogo, (reply) =>
                        {
                            IsBaseBtnRotating = false;
                            var isSuccess = reply != null && reply.IsSuccess;

                            // The preset apply is tracked separately from the startup logo through
                            // its own operation type.
                            TrackPc(TerminalControlOperationType.ClickPresetImage, isSuccess, LogoPresetImageName, reply?.OriginalMessage ?? string.Empty);
                            NotifyPlaySettingsApplyCompleted(isSuccess, reply?.OriginalMessage ?? string.Empty);

                            // PresetImageLogoBack now holds a copy of PresetImageLogo, so later
                            // edits to one are not seen through the other.
                            if (isSuccess)
                            {
                                //备份信息保存
                                PresetImageLogoBack = CloneByJson(PresetImageLogo);
                                NLogHelper.LogDebug("设置预置图片成功:");
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                            }
                            else
                            {
                                NLogHelper.LogDebug("设置预置图片失败:");
                                // Only a failed apply makes the button clickable again.
                                IsBaseBtnEnabled = true;
                                // Code -1004 selects the timeout text; a null reply or any other
                                // code selects the error-code text.
                                if (reply?.Code == -1004)
                                {
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Failed);
                                }
                                else
                                {
                                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"), ResultType.Failed);
                                }
                            }
                        });
                    }
                    else
                    {
                        // A failed upload stops the spinner and reports failure without calling
                        // SetPresetImage.
                        NLogHelper.LogError("上传预置图片失败:");
                        IsBaseBtnRotating = false;
                        NotifyPlaySettingsApplyCompleted(false, result?.OriginalMessage ?? string.Empty);
                    }
                });
            }
        }
        /// <summary>
        /// 获取预置LOGO设置
        /// </summary>
        private void GetPresetLOGO()
        {
            // Clears any earlier error before the request; the callback sets IsBaseLoading back to
            // false on both branches.
            IsBaseLoading = true;
            IsBaseError = false;
            BaseErrorMsg = "";
            PlayControlService.Instance.GetPresetImage((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug("获取预置图片接口成功:图片路径：" + result?.Data?.ImagePath);
                    // The backup is a copy, so later edits to PresetImageLogo are not seen through it.
                    PresetImageLogo = result.Data;
                    PresetImageLogoBack = CloneByJson(PresetImageLogo);
                    // Every "/mnt" occurrence is removed, not just a prefix: "/mnt/sdcard/p.png"
                    // becomes "/sdcard/p.png".
                    PresetImageLogo.ImagePath = PresetImageLogo.ImagePath.Replace("/mnt", "");
                    // A leading slash is ensured, so "data/p.png" becomes "/data/p.png"; a path
                    // that already starts with a slash or a backslash is kept as it is.
                    if (!PresetImageLogo.ImagePath.StartsWith("/") && !PresetImageLogo.ImagePath.StartsWith("\\"))
                    {
                        PresetImageLogo.ImagePath = "/" + PresetImageLogo.ImagePath;
                    }
                    // The picture bytes are fetched for the preview using the normalised device
                    // path.
                    PlayControlService.Instance?.GetScreenShotStreamAsync(PresetImageLogo.ImagePath, (imageBytes) =>
                    {
                        if (imageBytes != null)
                        {
                            NLogHelper.LogDebug("预置图片下载成功");
                            BitmapImage bitmap = new BitmapImage();
                            using (var ms = new MemoryStream(imageBytes))
                            {
                                bitmap.BeginInit();
                                // OnLoad decodes the bytes during EndInit, so the bitmap stays
                                // valid after the memory stream is disposed.
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.StreamSource = ms;
                                bitmap.EndInit();
                            }
                            LogoPresetImage = bitmap;
                            // When the device reports no image name, the name falls back to the
                            // file name taken from the device path.
                            LogoPresetImageName = PresetImageLogo.ImageName ?? Path.GetFileName(PresetImageLogo.ImagePath);
                            // The local path is built under the boot preset folder from that name;
                            // the downloaded bytes are used here only for the preview.
                            LogoPresetImagePath = Path.Combine(CommonFolderHelper.BootPresetPicPath, LogoPresetImageName);
                        }
                        else
                        {
                            // A failed download clears the preview, the name and the local path,
                            // while PresetImageLogo keeps the device's settings.
                            NLogHelper.LogError("预置图片下载失败");
                            LogoPresetImage = null;
                            LogoPresetImageName = "";
                            LogoPresetImagePath = "";
                        }
                    });
                }
                else
                {
                    NLogHelper.LogDebug("获取预置图片接口失败:");
                    // On failure PresetImageLogo is replaced with an empty PresetImage, and
                    // PresetImageLogoBack keeps whatever it held before.
                    PresetImageLogo = new PresetImage();
                    IsBaseError = true;
                    // Code -1004 selects the no-response message; any other failure, including a
                    // null result, selects the response-error message.
                    if (result?.Code == -1004)
                    {
                        BaseErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                    }
                    else
                    {
                        BaseErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                    }
                }
                IsBaseLoading = false;
                return;
            });
        }
        /// <summary>
        /// 显示预置画面
        /// </summary>
        public ICommand TestPreset => new DelegateCommand<object>(OnTestPreset, (arg) => true);
    }
}
