/*
 * Drives replace, crop, rotate and flip actions for the selected picture widget. Rotate and flip
 * share one path. A single active operation is recorded, a working copy of the picture file is
 * edited into a temporary output off the UI thread, and the result is applied back to the widget
 * on the UI thread if that widget is still selected. The recorded operation feeds the busy flag,
 * the per-button loading flags and the commands' CanExecute, so no second transform starts until
 * the first one ends. The temporary files are deleted in a finally block.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Common.Helper;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.View;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Program.ViewModel.RightProperty.Image
{
    public abstract class ImagePropertyBaseViewModel : WidgetPropertyBaseViewModel
    {
        private enum ImageTransformOp
        {
            None,
            Rotate,
            FlipHorizontal,
            FlipVertical
        }

        /// <summary>
        /// None means idle. A new transform is not started while another is recorded, because
        /// RunImageEditAsync checks this first.
        /// </summary>
        private ImageTransformOp _activeImageTransformOp = ImageTransformOp.None;
        private string _imageName;

        protected ImagePropertyBaseViewModel()
        {
            // Replace and crop have no CanExecute condition, so they stay available while a
            // transform is running.
            ReplaceBtnCommand = new DelegateCommand<object>(OnReplaceBtnCommand);
            CropCommand = new DelegateCommand<object>(OnCropCommand);
            RotateCommand = new DelegateCommand<object>(OnRotateCommand, _ => !IsImageTransformBusy);
            FlipHorizontalCommand = new DelegateCommand<object>(OnFlipHorizontalCommand, _ => !IsImageTransformBusy);
            FlipVerticalCommand = new DelegateCommand<object>(OnFlipVerticalCommand, _ => !IsImageTransformBusy);
        }

        public string ImageName
        {
            get => _imageName;
            set
            {
                SetProperty(ref _imageName, value);
            }
        }

        public bool IsImageTransformBusy => _activeImageTransformOp != ImageTransformOp.None;

        public bool IsRotateLoading => _activeImageTransformOp == ImageTransformOp.Rotate;

        public bool IsFlipHorizontalLoading => _activeImageTransformOp == ImageTransformOp.FlipHorizontal;

        public bool IsFlipVerticalLoading => _activeImageTransformOp == ImageTransformOp.FlipVertical;

        public ICommand ReplaceBtnCommand { get; set; }
        public ICommand CropCommand { get; set; }
        public ICommand RotateCommand { get; set; }
        public ICommand FlipHorizontalCommand { get; set; }
        public ICommand FlipVerticalCommand { get; set; }

        private void OnReplaceBtnCommand(object obj)
        {
            if (SelectWidget == null) return;
            new ReplaceWindow(MediaTypeEnum.PICTURE, SelectWidget).ShowDialog();
        }

        private void OnCropCommand(object obj)
        {
            if (SelectWidget == null) return;
            // The crop dialog is modal and saves through the callback. Afterwards SelectWidget is
            // raised again so bindings re-read the edited widget.
            new ImageCropWindow(SelectWidget, () =>
            {
                SaveWidgetData();
            }).ShowDialog();
            RaisePropertyChanged(nameof(SelectWidget));
        }

        private void OnRotateCommand(object obj)
        {
            RunImageEditSafe(ImageEditService.Rotate90Clockwise, ImageTransformOp.Rotate);
        }

        private void OnFlipHorizontalCommand(object obj)
        {
            RunImageEditSafe(ImageEditService.FlipHorizontal, ImageTransformOp.FlipHorizontal);
        }

        private void OnFlipVerticalCommand(object obj)
        {
            RunImageEditSafe(ImageEditService.FlipVertical, ImageTransformOp.FlipVertical);
        }

        /// <summary>
        /// Starts the edit without awaiting it. The continuation runs on the caller's
        /// synchronization context and logs the base exception if the task faults, so a failure is
        /// not left unobserved.
        /// </summary>
        private void RunImageEditSafe(Action<string, string> editAction, ImageTransformOp transformOp)
        {
            _ = RunImageEditAsync(editAction, transformOp).ContinueWith(
                t =>
                {
                    if (t.IsFaulted && t.Exception != null)
                    {
                        NLogHelper.LogError(
                            "ImagePropertyBaseViewModel ApplyImageEdit failed",
                            t.Exception.GetBaseException());
                    }
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async Task RunImageEditAsync(Action<string, string> editAction, ImageTransformOp transformOp)
        {
            // A request made while a transform is running is dropped, not queued.
            if (SelectWidget == null || IsImageTransformBusy)
            {
                NLogHelper.LogDebug(
                    $"[ImageEditDiag] RunImageEdit skip op={transformOp} reason={(SelectWidget == null ? "noWidget" : "busy")}");
                return;
            }

            // The widget is captured now so that a later check can tell whether the selection
            // changed while the edit ran.
            var widget = SelectWidget;
            var widgetId = widget.Uuid.ToString();
            var sourcePath = ImageMediaEditHelper.ResolvePictureFilePath(widget);
            if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
            {
                NLogHelper.LogDebug(
                    $"[ImageEditDiag] RunImageEdit skip op={transformOp} widget={widgetId} reason=sourceMissing path={sourcePath} orig={widget.OriginalDataSource} ds={widget.DataSource}");
                return;
            }

            // The busy state is set only after the source file is known to exist, so skipped
            // requests never change the loading flags.
            BeginImageTransform(transformOp);
            NLogHelper.LogDebug(
                $"[ImageEditDiag] RunImageEdit begin op={transformOp} widget={widgetId} src={sourcePath} tid={Environment.CurrentManagedThreadId}");
            string workSource = null;
            string tempOutput = null;
            try
            {
                // A render pass comes first so that the loading state can be drawn before the file
                // work starts.
                await YieldRenderAsync();
                // The edit works on a copy, so the file the widget points at is never the editor's
                // input. Both the copy and the edit run on the thread pool.
                workSource = await Task.Run(() => ImageMediaEditHelper.CopyToEditWorkFile(sourcePath));
                NLogHelper.LogDebug(
                    $"[ImageEditDiag] RunImageEdit workCopy op={transformOp} widget={widgetId} work={workSource}");
                tempOutput = await Task.Run(() => ApplyImageEditToTempFile(editAction, workSource));
                NLogHelper.LogDebug(
                    $"[ImageEditDiag] RunImageEdit renderDone op={transformOp} widget={widgetId} out={tempOutput != null} sameWidget={ReferenceEquals(SelectWidget, widget)}");
                // An empty output or a change of selection discards the result, so an edit never
                // lands on a widget the user has moved away from.
                if (!string.IsNullOrEmpty(tempOutput) && ReferenceEquals(SelectWidget, widget))
                {
                    var outputPath = tempOutput;
                    // Applying the file to the widget and saving are done through the UI
                    // dispatcher.
                    await UiDispatcherHelper.InvokeAsync(() =>
                    {
                        ImageMediaEditHelper.ApplyPictureFromFile(widget, outputPath, () => SaveWidgetData());
                    });
                    RaisePropertyChanged(nameof(SelectWidget));
                    NLogHelper.LogDebug(
                        $"[ImageEditDiag] RunImageEdit success op={transformOp} widget={widgetId}");
                }
                else
                {
                    NLogHelper.LogDebug(
                        $"[ImageEditDiag] RunImageEdit skipApply op={transformOp} widget={widgetId} reason={(string.IsNullOrEmpty(tempOutput) ? "emptyOutput" : "widgetChanged")}");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"[ImageEditDiag] RunImageEdit failed op={transformOp} widget={widgetId}", ex);
            }
            finally
            {
                // Cleanup runs on success, skip and failure alike. EndImageTransform comes last,
                // so the buttons re-enable only after the temporary files have been handled.
                DeleteTempFile(tempOutput);
                DeleteTempFile(workSource);
                EndImageTransform(transformOp);
            }
        }

        private void BeginImageTransform(ImageTransformOp transformOp)
        {
            _activeImageTransformOp = transformOp;
            NotifyImageTransformStateChanged();
        }

        private void EndImageTransform(ImageTransformOp transformOp)
        {
            // Clears the state only when the ending operation is the recorded one, so an end for a
            // different operation leaves the current busy state in place.
            if (_activeImageTransformOp == transformOp)
            {
                _activeImageTransformOp = ImageTransformOp.None;
            }
            NotifyImageTransformStateChanged();
        }

        /// <summary>
        /// Raises every derived flag and re-queries the three transform commands, whose CanExecute
        /// reads IsImageTransformBusy. The replace and crop commands are not re-queried.
        /// </summary>
        private void NotifyImageTransformStateChanged()
        {
            RaisePropertyChanged(nameof(IsImageTransformBusy));
            RaisePropertyChanged(nameof(IsRotateLoading));
            RaisePropertyChanged(nameof(IsFlipHorizontalLoading));
            RaisePropertyChanged(nameof(IsFlipVerticalLoading));
            if (RotateCommand is DelegateCommand<object> rotate)
            {
                rotate.RaiseCanExecuteChanged();
            }
            if (FlipHorizontalCommand is DelegateCommand<object> flipH)
            {
                flipH.RaiseCanExecuteChanged();
            }
            if (FlipVerticalCommand is DelegateCommand<object> flipV)
            {
                flipV.RaiseCanExecuteChanged();
            }
        }

        private static string ApplyImageEditToTempFile(Action<string, string> editAction, string sourcePath)
        {
            // The output goes in the system temp folder under a random name that keeps the source
            // extension. For example, a .png source gives pj_img_ followed by 32 hex digits and
            // .png.
            var tempOut = Path.Combine(Path.GetTempPath(), $"pj_img_{Guid.NewGuid():N}{Path.GetExtension(sourcePath)}");
            editAction(sourcePath, tempOut);
            // Null tells the caller that the edit produced no file.
            return File.Exists(tempOut) ? tempOut : null;
        }

        private static Task YieldRenderAsync()
        {
            // Queues an empty action at Render priority and completes once the dispatcher has run
            // it.
            return UiDispatcherHelper.InvokeAsync(
                () => { },
                DispatcherPriority.Render);
        }

        private static void DeleteTempFile(string path)
        {
            // Null, empty or already missing paths are ignored. IO errors such as a locked file
            // are logged at debug level and any other error at error level, so nothing thrown here
            // escapes the caller's finally block.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                File.Delete(path);
            }
            catch (IOException ex)
            {
                NLogHelper.LogDebug($"ImagePropertyBaseViewModel skip delete temp file: {path}, {ex.Message}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"ImagePropertyBaseViewModel delete temp file failed: {path}", ex);
            }
        }

        /// <summary>
        /// Left empty, so this base attaches nothing to the widget when it is set.
        /// </summary>
        protected override void OnSetWidgetData(WidgetData value)
        {
        }
    }
}
