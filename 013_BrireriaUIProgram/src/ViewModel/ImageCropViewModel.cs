/*
 * Backs an image crop window for one widget's picture. InitializeAsync copies the picture into a
 * fresh temp directory and loads a preview; the rotate and flip commands then write each edit of
 * that working copy to a new file in the same directory, and ConfirmCropAsync renders the crop
 * from the working copy and applies the output to the widget. The single _activeOperation field
 * keeps edits and confirmation from overlapping, and BeginOperation and EndOperation refresh the
 * busy flags and command states around it. InitializeAsync must run first: until it does, the
 * working path is empty and every edit and confirm returns early. Cleanup drops the preview and
 * deletes the temp directory.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.View.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Brireria.UI.Program.ViewModel;

/// <summary>
/// 图片裁剪 ViewModel，管理预览图像、裁剪比例和变换/确认命令。
/// </summary>
public class ImageCropViewModel : ViewModelBase
{
    /// <summary>
    /// Widget whose picture path is resolved at initialization and whose picture is replaced on
    /// confirmation.
    /// </summary>
    private readonly WidgetData _widget;
    /// <summary>
    /// Handed unchanged to ImageMediaEditHelper.ApplyPictureFromFile when a crop is confirmed.
    /// </summary>
    private readonly Action _saveCallback;
    /// <summary>
    /// Path of the current working copy; empty before initialization and after Cleanup. Each
    /// successful edit points it at a new file, and earlier files stay in the temp directory until
    /// Cleanup.
    /// </summary>
    private string _workFilePath = string.Empty;
    /// <summary>
    /// Per-session directory, null until InitializeAsync copies the source and again after Cleanup.
    /// </summary>
    private string? _tempWorkDir;
    /// <summary>
    /// Holds at most one running operation; the Is*Busy and Is*Enabled properties are all derived
    /// from it.
    /// </summary>
    private CropOperation _activeOperation = CropOperation.None;
    /// <summary>
    /// Assigned in the constructor from RatioItems[0], so it is non-null once construction ends.
    /// </summary>
    private CropRatioItem _selectedRatioItem = null!;
    private ImageCropRatioMode _selectedCropRatioMode;
    private ImageSource? _previewSource;
    private Size _imagePixelSize;
    private Rect _cropRect;

    public ImageCropViewModel(WidgetData widget, Action saveCallback)
    {
        _widget = widget;
        _saveCallback = saveCallback;

        // DelegateCommand runs synchronously, so each edit is started as a task through
        // RunEditCommandSafe. CanExecute here tests only IsImageEditBusy, and ApplyWorkEditAsync
        // itself also returns early while a confirmation runs.
        RotateCommand = new DelegateCommand<object>(_ => RunEditCommandSafe(() => ApplyWorkEditAsync(ImageEditService.Rotate90Clockwise)),
                                                    _ => !IsImageEditBusy);
        FlipHorizontalCommand = new DelegateCommand<object>(_ => RunEditCommandSafe(() => ApplyWorkEditAsync(ImageEditService.FlipHorizontal)),
                                                            _ => !IsImageEditBusy);
        FlipVerticalCommand = new DelegateCommand<object>(_ => RunEditCommandSafe(() => ApplyWorkEditAsync(ImageEditService.FlipVertical)),
                                                          _ => !IsImageEditBusy);
        // Cancel reports false through RequestClose and is disabled only while a confirmation is
        // being saved.
        CancelCommand = new DelegateCommand<object>(_ => RequestClose?.Invoke(false),
                                                    _ => !IsConfirmBusy);

        // Selecting the first item, Original, also sets SelectedCropRatioMode through the setter
        // below.
        RatioItems = new ObservableCollection<CropRatioItem>(CreateRatioItems());
        SelectedRatioItem = RatioItems[0];
    }

    /// <summary>
    /// 请求关闭裁剪窗口，true 为确认，false 为取消。
    /// </summary>
    public Action<bool>? RequestClose { get; set; }

    /// <summary>
    /// 镜像命令执行成功（工作副本已更新）后触发。
    /// </summary>
    public event EventHandler? WorkImageChanged;

    /// <summary>
    /// 裁剪比例选项列表。
    /// </summary>
    public ObservableCollection<CropRatioItem> RatioItems { get; }

    /// <summary>
    /// 镜像操作进行中。
    /// </summary>
    public bool IsImageEditBusy => _activeOperation == CropOperation.Edit;

    /// <summary>
    /// 确认裁剪保存中。
    /// </summary>
    public bool IsConfirmBusy => _activeOperation == CropOperation.Confirm;

    /// <summary>
    /// 镜像/旋转是否可点击（无并发操作时）。
    /// </summary>
    public bool IsImageEditEnabled => !IsImageEditBusy && !IsConfirmBusy;

    /// <summary>
    /// 确认是否可点击（无并发操作时）。
    /// </summary>
    public bool IsConfirmEnabled => !IsConfirmBusy && !IsImageEditBusy;

    /// <summary>
    /// 当前选中的裁剪比例。
    /// </summary>
    public CropRatioItem SelectedRatioItem
    {
        get => _selectedRatioItem;
        set
        {
            // Mode is copied only when the selection actually changed and the new item is
            // non-null; assigning null keeps the previous mode.
            if (SetProperty(ref _selectedRatioItem, value) && value != null)
            {
                SelectedCropRatioMode = value.Mode;
                RaisePropertyChanged(nameof(SelectedCropRatioMode));
            }
        }
    }

    /// <summary>
    /// 当前选中的裁剪比例模式（与 <see cref="SelectedRatioItem"/> 同步）。
    /// </summary>
    public ImageCropRatioMode SelectedCropRatioMode
    {
        get => _selectedCropRatioMode;
        private set => SetProperty(ref _selectedCropRatioMode, value);
    }

    /// <summary>
    /// 当前工作图片预览。
    /// </summary>
    public ImageSource? PreviewSource
    {
        get => _previewSource;
        set => SetProperty(ref _previewSource, value);
    }

    /// <summary>
    /// 工作图像的像素尺寸。
    /// </summary>
    public Size ImagePixelSize
    {
        get => _imagePixelSize;
        set => SetProperty(ref _imagePixelSize, value);
    }

    /// <summary>
    /// 裁剪区域在图像像素坐标中的矩形。
    /// </summary>
    public Rect CropRect
    {
        get => _cropRect;
        set => SetProperty(ref _cropRect, value);
    }

    /// <summary>
    /// 顺时针旋转 90° 的命令。
    /// </summary>
    public ICommand RotateCommand { get; }

    /// <summary>
    /// 水平镜像的命令。
    /// </summary>
    public ICommand FlipHorizontalCommand { get; }

    /// <summary>
    /// 垂直镜像的命令。
    /// </summary>
    public ICommand FlipVerticalCommand { get; }

    /// <summary>
    /// 取消裁剪的命令。
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// 将当前状态绑定到裁剪覆盖层控件。
    /// </summary>
    public void AttachOverlay(ImageCropOverlayControl overlay)
    {
        // Copies the current values to the overlay once; this method does not push later changes.
        overlay.PreviewSource = PreviewSource;
        overlay.CropRatioMode = SelectedCropRatioMode;
        overlay.ImagePixelSize = ImagePixelSize;
        overlay.CropRect = CropRect;
    }

    /// <summary>
    /// 从覆盖层控件同步裁剪区域到 ViewModel。
    /// </summary>
    public void SyncFromOverlay(ImageCropOverlayControl overlay)
    {
        // Only the crop rectangle flows back from the overlay; the other values flow one way, into
        // it.
        CropRect = overlay.CropRect;
    }

    /// <summary>
    /// 初始化工作图片与预览。
    /// </summary>
    public async Task InitializeAsync()
    {
        // When the picture can't be resolved or found, no temp directory is created, and the empty
        // working path makes later edits and confirmation no-ops.
        string? src = ImageMediaEditHelper.ResolvePictureFilePath(_widget);
        if (string.IsNullOrEmpty(src) || !File.Exists(src))
        {
            return;
        }

        // The GUID in "N" format gives a new directory for each session, so sessions never share
        // working files.
        _tempWorkDir = Path.Combine(Path.GetTempPath(), "TalleDex_ImageCrop", Guid.NewGuid().ToString("N"));
        string workDir = _tempWorkDir;
        _workFilePath = Path.Combine(workDir, Path.GetFileName(src));

        // The copy runs off the UI thread; ConfigureAwait(true) resumes on the captured context so
        // the preview properties are set there.
        await Task.Run(() =>
        {
            Directory.CreateDirectory(workDir);
            File.Copy(src, _workFilePath!, overwrite: true);
        }).ConfigureAwait(true);

        await ReloadPreviewAsync().ConfigureAwait(true);
    }

    private static void RunEditCommandSafe(Func<Task?> work)
    {
        // work may return null, which skips the continuation. The continuation is scheduled on the
        // caller's synchronization context and only logs faults, such as exceptions thrown outside
        // ApplyWorkEditAsync's try block.
        work()?.ContinueWith(t =>
        {
            if (t.IsFaulted && t.Exception != null)
            {
                NLogHelper.LogError("ImageCropViewModel command failed", t.Exception.GetBaseException());
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private async Task ReloadPreviewAsync()
    {
        if (string.IsNullOrEmpty(_workFilePath) || !File.Exists(_workFilePath))
        {
            return;
        }

        // A local copy gives the background lambda a fixed path even if _workFilePath changes
        // meanwhile.
        string workPath = _workFilePath;
        var size = await Task.Run(() => ImageEditService.GetImageSize(workPath)).ConfigureAwait(true);
        ImagePixelSize = new Size(size.width, size.height);
        // The size is read first on a worker thread, then the bitmap is built on the resumed
        // context.
        PreviewSource = CreateFrozenBitmap(workPath!);
    }

    /// <summary>
    /// 创建不走图像缓存、冻结后线程安全的只读源图。
    /// </summary>
    private static BitmapImage CreateFrozenBitmap(string workFilePath)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad decodes the whole file during EndInit, so the bitmap doesn't keep the file open
        // and the temp directory can be deleted later.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
        Uri fileUri = new Uri(workFilePath, UriKind.Absolute);
        bitmap.UriSource = new Uri($"{fileUri.AbsoluteUri}?v={Guid.NewGuid():N}", UriKind.Absolute);
        bitmap.EndInit();
        // Freezing makes the bitmap read-only, so it can be used from threads other than the one
        // that created it.
        bitmap.Freeze();
        return bitmap;
    }

    private async Task ApplyWorkEditAsync(Action<string, string> edit)
    {
        if (string.IsNullOrEmpty(_workFilePath) || !File.Exists(_workFilePath) || IsImageEditBusy || IsConfirmBusy)
        {
            return;
        }

        // The output keeps the working file's extension, so edits of photo.jpg go to
        // work_<guid>.jpg.
        string ext = Path.GetExtension(_workFilePath);
        // Falls back to the system temp directory when no session directory is set.
        string tempOut = Path.Combine(_tempWorkDir ?? Path.GetTempPath(), $"work_{Guid.NewGuid():N}{ext}");
        string sourcePath = _workFilePath;

        // The busy state is set before the first await, so the commands are disabled before any
        // work starts.
        BeginOperation(CropOperation.Edit);
        try
        {
            // Waits for the dispatcher to reach Render priority, giving it a chance to draw the
            // busy state before the edit starts.
            await YieldRenderAsync().ConfigureAwait(true);

            string? newWorkPath = await Task.Run(() =>
            {
                edit(sourcePath, tempOut);
                // Success is judged only by whether the output file exists; if the edit writes
                // nothing, the working copy and preview stay as they were.
                return File.Exists(tempOut) ? tempOut : null;
            }).ConfigureAwait(true);

            if (string.IsNullOrEmpty(newWorkPath))
            {
                return;
            }

            // The previous working file is not deleted here; Cleanup removes it with the
            // directory.
            _workFilePath = newWorkPath;
            await ReloadPreviewAsync().ConfigureAwait(true);
            // Raised only after the preview and pixel size already show the edited image.
            WorkImageChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("ImageCropViewModel edit failed", ex);
        }
        finally
        {
            // Runs on the early return above and on exceptions too, so the busy state is always
            // cleared.
            EndOperation(CropOperation.Edit);
        }
    }

    /// <summary>
    /// 按裁剪区域生成输出文件并写入组件。
    /// </summary>
    /// <param name="cropRect">裁剪区域（图像像素坐标）。</param>
    /// <param name="imageDisplayRect">用户看到的工作图轮廓在裁剪区坐标系中的位置（无缩放时等于 cropRect）。</param>
    public async Task<bool> ConfirmCropAsync(Rect cropRect, Rect imageDisplayRect)
    {
        string widgetId = _widget.Uuid.ToString();
        // Same guards as edits; the debug message reports the first failing check, which is the
        // working file first, then edit busy, then confirm busy.
        if (string.IsNullOrEmpty(_workFilePath) || !File.Exists(_workFilePath) || IsImageEditBusy || IsConfirmBusy)
        {
            NLogHelper.LogDebug($"[ImageEditDiag] ConfirmCrop skip widget={widgetId} reason={(string.IsNullOrEmpty(_workFilePath) || !File.Exists(_workFilePath) ? "workFileInvalid" : IsImageEditBusy ? "editBusy" : "confirmBusy")} work={_workFilePath}");
            return false;
        }

        string workFilePath = _workFilePath;
        string tempWorkDir = _tempWorkDir ?? Path.GetTempPath();

        BeginOperation(CropOperation.Confirm);
        NLogHelper.LogDebug($"[ImageEditDiag] ConfirmCrop begin widget={widgetId} crop={cropRect.Width:F0}x{cropRect.Height:F0} work={workFilePath} tid={Environment.CurrentManagedThreadId}");
        try
        {
            string? outputPath;
            try
            {
                // Both rectangles are passed unchanged to the renderer, which writes its output
                // into the session directory.
                outputPath = await Task.Run(() => ImageCropRenderHelper.RenderCropOutput(workFilePath,
                                                                                          tempWorkDir,
                                                                                          cropRect,
                                                                                          imageDisplayRect)).ConfigureAwait(true);
                if (string.IsNullOrEmpty(outputPath) || !File.Exists(outputPath))
                {
                    NLogHelper.LogDebug($"[ImageEditDiag] ConfirmCrop skip widget={widgetId} reason=renderOutputMissing");
                    return false;
                }

                NLogHelper.LogDebug($"[ImageEditDiag] ConfirmCrop renderDone widget={widgetId} out={Path.GetFileName(outputPath)}");
                // Applying the picture and running the save callback happen on the UI dispatcher,
                // and the method waits for them to finish.
                await UiDispatcherHelper.InvokeAsync(() =>
                {
                    ImageMediaEditHelper.ApplyPictureFromFile(_widget, outputPath!, _saveCallback);
                }, DispatcherPriority.Normal);
                // The preview is dropped only after success; on failure it stays, so the user can
                // try again.
                ReleasePreviewResources();
                NLogHelper.LogDebug($"[ImageEditDiag] ConfirmCrop success widget={widgetId}");
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"[ImageEditDiag] ConfirmCrop failed widget={widgetId}", ex);
                return false;
            }
        }
        finally
        {
            // Clears the confirm state on every exit path, including the false returns inside the
            // try.
            EndOperation(CropOperation.Confirm);
        }
    }

    private void BeginOperation(CropOperation operation)
    {
        // Overwrites any current operation without checking it; callers test the busy flags before
        // calling.
        _activeOperation = operation;
        NotifyOperationStateChanged();
    }

    private void EndOperation(CropOperation operation)
    {
        // Clears the state only when it still matches, so ending a replaced operation can't clear
        // a newer one. Notifications are raised either way.
        if (_activeOperation == operation)
        {
            _activeOperation = CropOperation.None;
        }

        NotifyOperationStateChanged();
    }

    private void NotifyOperationStateChanged()
    {
        RaisePropertyChanged(nameof(IsImageEditBusy));
        RaisePropertyChanged(nameof(IsConfirmBusy));
        RaisePropertyChanged(nameof(IsImageEditEnabled));
        RaisePropertyChanged(nameof(IsConfirmEnabled));
        (RotateCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        (FlipHorizontalCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        (FlipVerticalCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        (CancelCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
    }

    private static Task YieldRenderAsync()
    {
        // Queues an empty callback at Render priority; the returned task completes once the
        // dispatcher reaches it.
        return UiDispatcherHelper.InvokeAsync(() => { }, DispatcherPriority.Render);
    }

    private static IEnumerable<CropRatioItem> CreateRatioItems()
    {
        // Each tuple holds the mode, a resource key for a localized name, a literal name, and an
        // icon resource key. 9:16 and 16:9 reuse the icon keys of 3:4 and 4:3.
        var definitions = new[]
        {
            (ImageCropRatioMode.Original, "Program_MediaEdit_CropRatio_Original", (string?)null, "PicCutRatio_1"),
            (ImageCropRatioMode.Free, "Program_MediaEdit_CropRatio_Free", (string?)null, "PicCutRatio_2"),
            (ImageCropRatioMode.Ratio1_1, null, "1:1", "PicCutRatio_3"),
            (ImageCropRatioMode.Ratio3_4, null, "3:4", "PicCutRatio_4"),
            (ImageCropRatioMode.Ratio4_3, null, "4:3", "PicCutRatio_5"),
            (ImageCropRatioMode.Ratio9_16, null, "9:16", "PicCutRatio_4"),
            (ImageCropRatioMode.Ratio16_9, null, "16:9", "PicCutRatio_5")
        };

        foreach (var def in definitions)
        {
            yield return new CropRatioItem
            {
                Mode = def.Item1,
                DisplayName = def.Item2 != null ? ResourceDictionaryManager.GetResource(def.Item2) : def.Item3 ?? string.Empty,
                IconSource = LoadRatioIcon(def.Item4)
            };
        }
    }

    private static ImageSource? LoadRatioIcon(string resourceKey)
    {
        // Without a WPF Application there are no resources to search, so no icon is returned.
        if (Application.Current == null)
        {
            return null;
        }

        try
        {
            // FindResource throws when the key is missing, which is caught below; a resource that
            // isn't an ImageSource yields null through as.
            return Application.Current.FindResource(resourceKey) as ImageSource;
        }
        catch (ResourceReferenceKeyNotFoundException)
        {
            return null;
        }
    }

    private void ReleasePreviewResources()
    {
        PreviewSource = null;
    }

    /// <summary>
    /// 关闭裁剪窗口时释放预览位图并清理临时文件。
    /// </summary>
    public void Cleanup()
    {
        // Clearing the working path first makes any later edit or confirm return early.
        ReleasePreviewResources();
        _workFilePath = string.Empty;
        string? dir = _tempWorkDir;
        _tempWorkDir = null;
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
        {
            return;
        }

        // Deletion is posted to run later at ApplicationIdle priority, after pending dispatcher
        // work, and is not awaited.
        UiDispatcherHelper.Post(() => TryDeleteTempWorkDir(dir), DispatcherPriority.ApplicationIdle);
    }

    private static void TryDeleteTempWorkDir(string dir)
    {
        // Makes up to three attempts. An IOException on attempts 0 or 1 sleeps 50 ms and retries;
        // on the third attempt it falls through to the general handler and is logged. Any other
        // exception is logged and ends the loop at once.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, recursive: true);
                }

                break;
            }
            catch (IOException) when (attempt < 2)
            {
                Thread.Sleep(50);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ImageCropViewModel cleanup failed", ex);
                break;
            }
        }
    }

    private enum CropOperation
    {
        None,
        Edit,
        Confirm
    }
}
