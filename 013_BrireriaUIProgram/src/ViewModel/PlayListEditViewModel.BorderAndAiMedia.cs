/*
 * Keeps the selected container's border settings in step across three places: the bindable
 * properties the editor binds to, the container's Border model, and the container's live preview,
 * which PreviewManager finds by UUID. Edits go from a setter or command into a Set… method that
 * writes the model, pushes the same value to the preview and calls SaveData. RefreshBorder goes
 * the other way: it loads the model into the properties through their backing fields, so no setter
 * side effects run. The rest opens the AI agent window and handles media it sends back: the media
 * is downloaded with a progress window, imported through ImportFileAction, and then either added
 * as new media or used to replace the widget it came from.
 */
using Base.MessageCenter;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using brireria.Core.Device.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Cloud.AIAgent;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Program.Helper;
using Path = System.IO.Path;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        #region 属性申明

        /// <summary>
        /// 边框主背景
        /// </summary>
        public string FirstBColor
        {
            get => _firstBColor;
            set
            {
                // SetFirstColor runs only when SetProperty reports a real change. Setting the same
                // color again writes nothing to the model or preview and does not save.
                if (SetProperty(ref _firstBColor, value))
                    SetFirstColor(value);
            }
        }

        /// <summary>
        /// 边框副背景
        /// </summary>
        public string SecondBColor
        {
            get => _secondBColor;
            set
            {
                // Same change-only rule as FirstBColor; here the value goes to the border's
                // ForegroundColor and the preview's gradient color.
                if (SetProperty(ref _secondBColor, value))
                    SetSecondColor(value);
            }
        }

        /// <summary>
        /// 边框一级类型
        /// </summary>
        public ObservableCollection<MemberValue> BorderTypes
        {
            get => _borderTypes;
            set => SetProperty(ref _borderTypes, value);
        }

        /// <summary>
        /// 边框一级类型选中项
        /// </summary>
        public MemberValue BorderTypeSelected
        {
            get => _borderTypeSelected;
            set
            {
                // A null selection is stored but not applied, so clearing the combo box leaves the
                // border model as it was.
                if (SetProperty(ref _borderTypeSelected, value))
                {
                    if (value != null)
                        SetPropertyBorderType(value);
                }
            }
        }


        /// <summary>
        /// 边框二级类型
        /// </summary>
        public ObservableCollection<MemberValue> BorderStyles
        {
            get => _borderStyles;
            set => SetProperty(ref _borderStyles, value);
        }

        /// <summary>
        /// 边框二级类型选中项
        /// </summary>
        public MemberValue BorderStylesSelected
        {
            get => _borderStylesSelected;
            set
            {
                // SetBorderStyle ignores a null item, so clearing this selection changes nothing
                // in the model or preview.
                if (SetProperty(ref _borderStylesSelected, value))
                {
                    SetBorderStyle(value);
                }
            }
        }

        /// <summary>
        /// 自定义图片边框
        /// </summary>
        public ObservableCollection<MemberValue> PatternStyles
        {
            get => _patternStyles;
            set => SetProperty(ref _patternStyles, value);
        }

        /// <summary>
        /// 自定义图片边框选中项
        /// </summary>
        public MemberValue PatternStylesSelected
        {
            get => _patternStylesSelected;
            set
            {
                // SetPatternBorder ignores a null item and also does nothing when the container
                // has no preview.
                if (SetProperty(ref _patternStylesSelected, value))
                {
                    SetPatternBorder(value);
                }
            }
        }

        /// <summary>
        /// 画面循环方向顺时针
        /// </summary>
        public bool IsClockWise
        {
            get => _isClockWise;
            set
            {
                SetProperty(ref _isClockWise, value);
            }
        }

        /// <summary>
        /// 画面循环方向逆时针
        /// </summary>
        public bool IsAntiClockWise
        {
            get => _isAntiClockWise;
            set
            {
                SetProperty(ref _isAntiClockWise, value);
            }
        }

        /// <summary>
        /// 是否显示边框标题
        /// </summary>
        public bool IsHasBorder
        {
            get => _isHasBorder;
            set
            {
                SetProperty(ref _isHasBorder, value);
            }
        }

        /// <summary>
        /// 是否显示边框颜色标题
        /// </summary>
        public bool IsHasBorderColor
        {
            get => _isHasBorderColor;
            set
            {
                SetProperty(ref _isHasBorderColor, value);
            }
        }


        /// <summary>
        /// 边框流动方向切换
        /// </summary>
        public ICommand BorderMoveTypeChangeCommand =>
            new DelegateCommand<object>(OnBorderMoveTypeChange, (arg) =>
            {
                // The command can always execute; an unusable argument is filtered out inside
                // OnBorderMoveTypeChange.
                return true;
            });

        #endregion

        #region 方法申明+++

        /// <summary>
        /// The command parameter is expected as a string. "0" maps to clockwise and any other
        /// string to anticlockwise, in both the model's MoveType and the preview's numeric
        /// direction.
        /// </summary>
        private void OnBorderMoveTypeChange(object obj)
        {
            // A parameter that is not a string is ignored.
            if (obj is string clockWise)
            {
                var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
                if (pre != null)
                {
                    //clockWise 0 顺时针 1逆时针
                    ContainerSelected.Border.Effects.MoveType = clockWise == "0" ? MoveType.CLOCK_WISE : MoveType.ANTI_CLOCK_WISE;
                    // The preview takes the direction as an int, 0 or 1, matching the same test on
                    // the string.
                    pre?.SetWidgetBorderDirection(clockWise == "0" ? 0 : 1);
                    SaveData();
                }
            }
        }

        /// <summary>
        /// 设置首背景颜色
        /// </summary>
        /// <param name="color"></param>
        private void SetFirstColor(string color)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                // A null or empty color falls back to the all-zero color string, so the model and
                // preview always get a non-empty value.
                var newColor = string.IsNullOrEmpty(color) ? ("#" + "00000000") : color;
                ContainerSelected.Border.BackgroundColor = newColor;
                pre?.SetWidgetBorderBackColor(newColor);
                SaveData();
            }
        }

        /// <summary>
        /// 设置次背景颜色
        /// </summary>
        /// <param name="color"></param>
        private void SetSecondColor(string color)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                // Same fallback as SetFirstColor, applied to the border's ForegroundColor.
                var newColor = string.IsNullOrEmpty(color) ? "#00000000" : color;
                ContainerSelected.Border.ForegroundColor = newColor;
                pre?.SetWidgetBorderGraColor(newColor);
                SaveData();
            }
        }

        /// <summary>
        /// 设置边框边宽
        /// </summary>
        /// <param name="width"></param>
        private void SetBorderWidth(double width)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                // Convert.ToInt32 rounds half to even, so a slider value of 2.5 becomes 2 and 3.5
                // becomes 4.
                var bWidth = Convert.ToInt32(width);
                ContainerSelected.Border.Width = bWidth;
                // The model keeps the rounded width even when it is 0, but the preview is never
                // given less than 1. A width of 0.4 is stored as 0 and drawn as 1.
                pre?.SetWidgetBorderWidth(bWidth < 1 ? 1 : bWidth);
                SaveData();
            }
        }

        /// <summary>
        /// 设置边框流动速度
        /// </summary>
        /// <param name="scrollSpeed"></param>
        private void SetBorderScrollSpeed(double scrollSpeed)
        {
            // Like SetBorderWidth, this only acts when the container has a preview, and it rounds
            // the speed with the same half-to-even rule.
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null)
            {
                var bSpeed = Convert.ToInt32(scrollSpeed);
                ContainerSelected.Border.Effects.Speed = bSpeed;
                pre?.SetWidgetBorderScrollSpeed(bSpeed);
                SaveData();
            }
        }

        /// <summary>
        /// 设置选中图片边框
        /// </summary>
        /// <param name="patternStylesSelected"></param>
        private void SetPatternBorder(MemberValue patternStylesSelected)
        {
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null && patternStylesSelected != null)
            {
                // The item's own PatternBorderWidth wins when it is positive. Otherwise the width
                // comes from PatternBorderCatalog by Mvalue, and stays at the non-positive value
                // if the catalog has no entry.
                var bWidth = patternStylesSelected.PatternBorderWidth;
                PatternBorderEntry patternDef = default;
                if (bWidth <= 0 && PatternBorderCatalog.TryGetByMvalue(patternStylesSelected.Mvalue, out patternDef))
                    bWidth = patternDef.BorderWidth;
                //保存源文件
                ContainerSelected.Border.OriginalBorderSource = patternStylesSelected.ImagePath;
                // Unlike SetBorderWidth, the pattern width goes to the preview unclamped.
                ContainerSelected.Border.Width = bWidth;
                ContainerSelected.Border.Style = patternStylesSelected.Mvalue;
                ContainerSelected.Border.BorderSource = patternStylesSelected.ImagePath;
                pre?.SetWidgetBorderType(patternStylesSelected.Mvalue, patternStylesSelected.ImagePath);
                pre?.SetWidgetBorderWidth(bWidth);
                SaveData();
            }
        }

        /// <summary>
        /// 选中二级类型
        /// </summary>
        /// <param name="borderStylesSelected"></param>
        private void SetBorderStyle(MemberValue borderStylesSelected)
        {
            // Does nothing without a preview or a style item, so the model's Style, source and
            // colors stay untouched.
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            if (pre != null && borderStylesSelected != null)
            {
                ContainerSelected.Border.BorderSource = borderStylesSelected.ImagePath;
                //保存源文件
                ContainerSelected.Border.OriginalBorderSource = borderStylesSelected.ImagePath;
                ContainerSelected.Border.Style = borderStylesSelected.Mvalue;

                // The current color and width properties are copied into the model, so switching
                // between normal styles keeps whatever colors and width the user had set.
                ContainerSelected.Border.BackgroundColor = FirstBColor;
                ContainerSelected.Border.ForegroundColor = SecondBColor;

                // BorderWidth is rounded the same way as in SetBorderWidth, and the preview again
                // gets at least 1.
                var bWidth = Convert.ToInt32(BorderWidth);
                ContainerSelected.Border.Width = bWidth;

                pre?.SetWidgetBorderType(borderStylesSelected.Mvalue, borderStylesSelected.ImagePath);
                pre?.SetWidgetBorderWidth(bWidth < 1 ? 1 : bWidth);
                pre?.SetWidgetBorderBackColor(FirstBColor);
                pre?.SetWidgetBorderGraColor(SecondBColor);
                SaveData();
            }
        }

        /// <summary>
        /// 选中边框一级类型
        /// </summary>
        /// <param name="borderTypeSelected"></param>
        private void SetPropertyBorderType(MemberValue borderTypeSelected)
        {
            // The preview may be null here. Each case still updates the visibility flags and the
            // model and saves, but the preview calls and the Set…/Init… helpers that check for a
            // preview do nothing.
            var pre = PreviewManager.Instance.GetContainerPreview(ContainerSelected?.Uuid.ToString());
            // Mvalue 0 removes the border, 1 selects a normal style, and 2 selects a custom image
            // border. Any other value falls through and changes nothing.
            switch (borderTypeSelected.Mvalue)
            {
                //无
                case 0:
                    IsHasBorder = false;
                    IsHasBorderColor = false;
                    // Passing type 0 with an empty path clears the border from the preview. The
                    // model is reset to width 0, style 0 and the all-zero background, while its
                    // source and foreground color are left as they were.
                    pre?.SetWidgetBorderType(0, string.Empty);
                    ContainerSelected.Border.Width = 0;
                    ContainerSelected.Border.Style = 0;
                    ContainerSelected.Border.BackgroundColor = "#00000000";
                    SaveData();
                    break;
                case 1:
                    IsHasBorder = true;
                    IsHasBorderColor = true;
                    // The backing field is written directly and the change raised by hand, so the
                    // BorderStylesSelected setter does not fire. SetBorderStyle is then called
                    // exactly once, explicitly.
                    _borderStylesSelected = BorderStyles?.FirstOrDefault();
                    RaisePropertyChanged(nameof(BorderStylesSelected));
                    SetBorderStyle(_borderStylesSelected);
                    // Runs after SetBorderStyle, so the width, colors, speed and direction that
                    // SetBorderStyle just copied from the properties are overwritten with fixed
                    // defaults. A newly chosen normal border therefore always starts from those
                    // defaults.
                    InitBorderStyles(pre);
                    SaveData();
                    break;
                case 2:
                    IsHasBorder = true;
                    IsHasBorderColor = false;
                    // Same direct-field pattern as the normal case, so SetPatternBorder runs once
                    // for the first pattern in the list. A null first item is passed through and
                    // ignored.
                    _patternStylesSelected = PatternStyles?.FirstOrDefault();
                    RaisePropertyChanged(nameof(PatternStylesSelected));
                    SetPatternBorder(_patternStylesSelected);
                    if (PatternStylesSelected != null)
                    {
                        ContainerSelected.Border.BorderSource = PatternStylesSelected.ImagePath;
                        //保存源文件
                        ContainerSelected.Border.OriginalBorderSource = PatternStylesSelected.ImagePath;
                    }
                    // Pattern borders get only speed and direction defaults; their width comes
                    // from SetPatternBorder.
                    InitPatternBorder(pre);
                    SaveData();
                    break;
            }
        }


        /// <summary>
        /// 一级类型选中，初始化二级类型
        /// </summary>
        private void InitBorderStyles(ContainerPreview containerPreview)
        {
            if (containerPreview != null)
            {
                // The model and preview get the same literal defaults one after the other; keep
                // them paired when changing a default.
                ContainerSelected.Border.Width = 1;
                ContainerSelected.Border.BackgroundColor = "#FF0000";
                ContainerSelected.Border.ForegroundColor = "#00FF00";
                ContainerSelected.Border.Effects.Speed = 2;
                ContainerSelected.Border.Effects.MoveType = MoveType.CLOCK_WISE;
                containerPreview?.SetWidgetBorderWidth(1);
                containerPreview?.SetWidgetBorderBackColor("#FF0000");
                containerPreview?.SetWidgetBorderGraColor("#00FF00");
                containerPreview?.SetWidgetBorderScrollSpeed(2);
                containerPreview?.SetWidgetBorderDirection(0);
                // Backing fields are set and PropertyChanged raised by hand. Going through the
                // setters would run SetFirstColor, SetSecondColor and the rest again, each pushing
                // to the preview and calling SaveData.
                _borderWidth = 1;
                _firstBColor = "#FF0000";
                _secondBColor = "#00FF00";
                _borderScrollSpeed = 2;

                RaisePropertyChanged(nameof(BorderWidth));
                RaisePropertyChanged(nameof(FirstBColor));
                RaisePropertyChanged(nameof(SecondBColor));
                RaisePropertyChanged(nameof(BorderScrollSpeed));
                RefreshMoveType();
            }
        }

        /// <summary>
        /// 自定义图片边框
        /// </summary>
        private void InitPatternBorder(ContainerPreview containerPreview)
        {
            if (containerPreview != null)
            {
                ContainerSelected.Border.Effects.Speed = 2;
                ContainerSelected.Border.Effects.MoveType = MoveType.CLOCK_WISE;
                containerPreview?.SetWidgetBorderScrollSpeed(2);
                containerPreview?.SetWidgetBorderDirection(0);
                // Unlike InitBorderStyles, the speed is assigned through the property, so whatever
                // that setter does runs as well.
                BorderScrollSpeed = 2;
                // Notifies SecondBColor without changing it, so bindings re-read the current
                // value.
                RaisePropertyChanged(nameof(SecondBColor));
                RefreshMoveType();
            }
        }

        /// <summary>
        /// 播放容器选中边框属性更新
        /// </summary>
        private void RefreshBorder()
        {
            // Maps the model's numeric Style back to the first-level type: 0 is none, 1 to 5 is a
            // normal style, and anything above 5 is a custom pattern. For example, Style 7 selects
            // type 2 and the pattern whose Mvalue is 7. A negative Style matches no branch, but
            // BorderTypeSelected is still re-raised with its old value.
            if (ContainerSelected != null)
            {
                //无边框
                if (ContainerSelected.Border.Style == 0)
                {
                    // Backing fields are used throughout so that loading a container does not
                    // trigger the setters, which would write back to the model, the preview and
                    // SaveData.
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 0);
                    IsHasBorder = false;
                    IsHasBorderColor = false;
                }
                //普通边框
                else if (ContainerSelected.Border.Style > 0 && ContainerSelected.Border.Style <= 5)
                {
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 1);
                    // If no style in BorderStyles has this Mvalue, the selection becomes null.
                    _borderStylesSelected = BorderStyles.FirstOrDefault(x => x.Mvalue == ContainerSelected.Border.Style);
                    RaisePropertyChanged(nameof(BorderStylesSelected));

                    IsHasBorder = true;
                    IsHasBorderColor = true;

                    _borderScrollSpeed = Convert.ToDouble(ContainerSelected.Border.Effects?.Speed);
                    RaisePropertyChanged(nameof(BorderScrollSpeed));
                    _borderWidth = Convert.ToDouble(ContainerSelected.Border.Width);
                    RaisePropertyChanged(nameof(BorderWidth));
                    _firstBColor = ContainerSelected.Border.BackgroundColor;
                    _secondBColor = ContainerSelected.Border.ForegroundColor;
                    RaisePropertyChanged(nameof(FirstBColor));
                    RaisePropertyChanged(nameof(SecondBColor));

                    _borderWidth = Convert.ToDouble(ContainerSelected.Border.Width);
                    RaisePropertyChanged(nameof(BorderWidth));
                    RefreshMoveType();
                }
                // 自定义图片 边框 
                else if (ContainerSelected.Border.Style > 5)
                {
                    _borderTypeSelected = BorderTypes.FirstOrDefault(x => x.Mvalue == 2);
                    // If no pattern in PatternStyles has this Style value, the pattern selection
                    // becomes null.
                    _patternStylesSelected = PatternStyles.FirstOrDefault(x => x.Mvalue == ContainerSelected.Border.Style);
                    RaisePropertyChanged(nameof(PatternStylesSelected));
                    IsHasBorder = true;
                    IsHasBorderColor = false;
                    _borderScrollSpeed = Convert.ToDouble(ContainerSelected.Border.Effects?.Speed);
                    RaisePropertyChanged(nameof(BorderScrollSpeed));
                    RefreshMoveType();
                }
                // Raised once at the end because each branch wrote _borderTypeSelected directly.
                RaisePropertyChanged(nameof(BorderTypeSelected));
            }
        }

        /// <summary>
        /// 刷新 画面循环方向
        /// </summary>
        private void RefreshMoveType()
        {
            // Keeps the two radio flags mutually exclusive; exactly one of them is set to true.
            if (ContainerSelected != null)
            {
                // Anything other than CLOCK_WISE, including a null Effects, shows as
                // anticlockwise.
                if (ContainerSelected.Border.Effects?.MoveType == MoveType.CLOCK_WISE)
                {
                    _isClockWise = true;
                    _isAntiClockWise = false;
                    RaisePropertyChanged(nameof(IsClockWise));
                    RaisePropertyChanged(nameof(IsAntiClockWise));
                }
                else
                {
                    _isClockWise = false;
                    _isAntiClockWise = true;
                    RaisePropertyChanged(nameof(IsClockWise));
                    RaisePropertyChanged(nameof(IsAntiClockWise));
                }
            }
        }

        /// <summary>
        /// Set from outside this code. It imports a local file path as media and returns its store
        /// record, or null. OnAiAddToCanvasCallback does nothing while this is unset.
        /// </summary>
        public Func<string, Task<WidgetMediaStore>> ImportFileAction { get; set; }

        /// <summary>
        /// Opens the agent window non-modally over the main window and keeps the reference in
        /// aiAgentWindow until the window closes. Media the user sends to the canvas comes back
        /// through OnAiAddToCanvasCallback.
        /// </summary>
        public async Task OnAiEditAction(IntPtr? idPtr, string id)
        {
            var window = new AiAgentWindow { Owner = Application.Current?.MainWindow, Height = 732,  MaxHeight = 800};
            window.SetData(PlayListModel ,id);
            // Subscribed before Show, so the reference is cleared even if the window closes
            // immediately.
            window.Closed += OnAiAgentWindowClosed;
            aiAgentWindow = window;
            //去掉ai扩写功能
            window.ShowAIGdown = false;
            window.AddToCanvasCallback = OnAiAddToCanvasCallback;
            window.Show();
        }

        /// <summary>
        /// Unsubscribes so a closed window no longer holds this view model through the event.
        /// </summary>
        private void OnAiAgentWindowClosed(object sender, EventArgs e)
        {
            if (sender is AiAgentWindow window)
            {
                window.Closed -= OnAiAgentWindowClosed;
            }

            aiAgentWindow = null;
        }

        /// <summary>
        /// Downloads the AI media, imports it, and marks it as AI-generated when asked. When there
        /// is a target widget in the currently selected container, the widget is replaced in place;
        /// otherwise the import goes through the normal add-to-screen message path.
        /// </summary>
        private async Task OnAiAddToCanvasCallback(string mediaType, string mediaurl, WidgetContainerData container, WidgetData widgetItem, bool isAiGenerated)
        {
            if (ImportFileAction == null) return;
            // An empty result means the download failed or returned no path; the user sees the
            // failure message and nothing is imported.
            var path = await DownloadMedia(mediaType, mediaurl);
            if (string.IsNullOrEmpty(path))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Failed);
                return;
            }

            // A null import result stops here without any message to the user.
            var res=await ImportFileAction.Invoke(path);
            if (res == null) return;
            if (isAiGenerated)
            {
                res.IsAiGenerated = true;
                // The AI flag is saved on the store record as well as on the widget, so the media
                // keeps it outside this canvas.
                MediaStoreManager.GetInstance().UpdateMediaStore(res);
                NLogHelper.LogDebug(LogModuleType.Render, $"【AI水印】AI编辑添加到画布 type={mediaType} aiGenerated=true");
            }

            if (widgetItem != null)
            {
                widgetItem.AiGenerated = isAiGenerated;
            }

            // The container is compared by reference. If the user selected a different container
            // while the agent window was open, the media is added as new content instead of
            // replacing a widget in the old container.
            if (widgetItem == null || ContainerSelected != container || ContainerSelected == null)
            {
                OnAddMediaToScreenAction(null, new MessageEventArgs("AddMediaToScreenMessage", res, null));
                return;
            }

            if ("image".Equals(mediaType, StringComparison.OrdinalIgnoreCase))
            {
                // Uses the MD5 from the store record when there is one, and otherwise hashes the
                // file. DataSource becomes hash plus extension; for example, hash abc and path
                // x.png give abc.png.
                var md5 = string.IsNullOrEmpty(res.Md5) ? FileManager.GetMD5WithFilePath(res.FilePath) : res.Md5;
                var ext = Path.GetExtension(res.FilePath);
                widgetItem.OriginalDataSource = res.FilePath;
                widgetItem.DataSource = md5 + ext;
                widgetItem.Name = res.FileName;
                widgetItem.ShowPic = res.ThumbnailPath;

                WidgetPreviewBase previewWidget = null;
                previewWidget = PreviewManager.Instance.GetWidgetPreview(widgetItem.Uuid.ToString());
                NLogHelper.LogDebug(LogModuleType.Render, $"【AI水印】AI替换画布素材 uuid={widgetItem.Uuid} aiGenerated={widgetItem.AiGenerated} previewType={previewWidget?.GetType().Name}");
                // The image replaces the widget's source in whichever preview kind it already has.
                // If the preview is none of these three kinds, the model is updated but the
                // preview is not.
                if (previewWidget is VideoThumbWidgetPreview videoThumb)
                {
                    videoThumb.SetWidgetSource(res.ThumbnailPath, widgetItem.AiGenerated);
                }
                else if (previewWidget is GifWidgetPreview gifThumb)
                {
                    gifThumb.SetWidgetSource(res.ThumbnailPath, widgetItem.AiGenerated);
                }
                else if (previewWidget is PictureWidgetPreview picture)
                {
                    picture.SetWidgetSource(
                        MediaPreviewSourceHelper.ResolvePicturePreviewSource(res.FilePath, res.ThumbnailPath),
                        widgetItem.AiGenerated);
                }
            }
            else
            {
                // Any media type other than image is handled as video. The widget's type is
                // rewritten to video and its preview is rebuilt instead of updated in place.
                var md5 = string.IsNullOrEmpty(res.Md5) ? FileManager.GetMD5WithFilePath(res.FilePath) : res.Md5;
                var ext = Path.GetExtension(res.FilePath);
                widgetItem.OriginalDataSource = res.FilePath;
                widgetItem.DataSource = md5 + ext;
                widgetItem.Name = res.FileName;
                widgetItem.ShowPic = res.ThumbnailPath;
                widgetItem.RealType = "video";
                widgetItem.Type = WidgetType.VIDEO.ToString();
                var previousWidget = PreviewManager.Instance.GetWidgetPreview(widgetItem.Uuid.ToString());
                // Without an existing preview or a container, the model changes above stay in
                // place but no preview is rebuilt; the case is only logged.
                if (previousWidget == null || container == null)
                {
                    NLogHelper.LogInfo(LogModuleType.RenderContainer, $"OnAiAddToCanvasCallback replace previewWidget or containerSelected is null {previousWidget} {container}");
                    return;
                }

                // The old preview is disposed before AddWidgetPreview, so the widget's UUID does
                // not end up with two previews.
                PreviewManager.Instance.DisposeWidgetPreview(widgetItem.Uuid.ToString());
                AddWidgetPreview(container.WinId, widgetItem, true, true);
            }
        }

        /// <summary>
        /// Returns a local file path for the media, or an empty string on failure. The order is: an
        /// existing final file, then a cached image finalized again, then an HTTP download with a
        /// progress window.
        /// </summary>
        private async Task<string> DownloadMedia(string type, string sourceUrl)
        {
            var isImage = "image".Equals(type, StringComparison.OrdinalIgnoreCase);
            if (isImage)
            {
                // Images are looked up by URL for an already finalized file; other media are
                // looked up at their fixed download path.
                var existingPath = DownloadHelper.TryGetExistingAiImagePath(sourceUrl);
                if (!string.IsNullOrEmpty(existingPath) && FileHelper.IsExistFile(existingPath))
                {
                    return existingPath;
                }
            }
            else
            {
                var videoPath = DownloadHelper.GetAiMediaDownloadPath(type, sourceUrl);
                if (FileHelper.IsExistFile(videoPath))
                {
                    return videoPath;
                }
            }

            // Images download into a stable cache path and are finalized afterwards; other media
            // download straight to their final path.
            string cachePath = isImage ? DownloadHelper.GetStableCacheDownloadPath(sourceUrl) : DownloadHelper.GetAiMediaDownloadPath(type, sourceUrl);
            if (isImage && FileHelper.IsExistFile(cachePath))
            {
                try
                {
                    // Finalizing runs off the UI thread. Any exception is swallowed and execution
                    // falls through to a fresh download.
                    var finalized = await Task.Run(() => DownloadHelper.FinalizeAiImageDownload(sourceUrl, cachePath));
                    if (FileHelper.IsExistFile(finalized))
                    {
                        return finalized;
                    }
                }
                catch
                {
                }
            }

            // Turns the callback-based download into an awaitable task. Every branch of the
            // callback sets a result exactly once, and the returned task completes only when that
            // callback runs.
            var taskCompletionSource = new TaskCompletionSource<string>();

            // Reuses a progress window that is already open instead of showing a second one.
            if (_tipsMessageWindow == null)
            {
                _tipsMessageWindow = TipsMessageWindow.Show(Application.Current.MainWindow);
            }

            var downloadStatusText = ResourceDictionaryManager.GetResource("TaskCenter_DownloadRunning");
            // The window starts at 0 percent before any progress report arrives.
            _tipsMessageWindow.UpdateProgress(0, downloadStatusText);

            // 使用HttpsProtocol实例下载文件
            HttpsProtocol.Instance.DownloadAsync<string>(res =>
            {
                // On success the returned path is used, falling back to cachePath when it is null.
                // For images, the finalized path is used only if that file exists; otherwise the
                // raw downloaded path is returned.
                if (res.IsSuccess)
                {
                    // 成功获取到文件路径，完成TaskCompletionSource
                    var downloadedPath = res.Data ?? cachePath;
                    if (isImage)
                    {
                        try
                        {
                            if (FileHelper.IsExistFile(downloadedPath))
                            {
                                // Runs on the download callback's thread, unlike the Task.Run
                                // finalize above; a failure here still returns the unfinalized
                                // path.
                                var finalized = DownloadHelper.FinalizeAiImageDownload(sourceUrl, downloadedPath);
                                taskCompletionSource.SetResult(FileHelper.IsExistFile(finalized) ? finalized : downloadedPath);
                            }
                            else
                            {
                                taskCompletionSource.SetResult(downloadedPath);
                            }
                        }
                        catch
                        {
                            taskCompletionSource.SetResult(downloadedPath);
                        }
                    }
                    else
                    {
                        taskCompletionSource.SetResult(downloadedPath);
                    }

                }
                else
                {
                    // 下载失败，完成TaskCompletionSource并返回错误
                    taskCompletionSource.SetResult("");
                }
                // 关闭进度显示窗口
                _tipsMessageWindow?.Close();
                // Cleared after closing so the next download opens a fresh window.
                _tipsMessageWindow = null;
            }, sourceUrl, null, cachePath, "", (progress, total) =>
            {
                // Progress arrives off the UI thread and is moved to the UI dispatcher before the
                // window is touched.
                TaskAsyncHelper.ToUiDispatcher(() =>
                {
                    // 确保progress和total在0-100范围内
                    int safeProgress = total > 0 ? (int)Math.Min(100.0, Math.Max(0.0, (progress * 100.0) / (total))) : 0;
                    // The percentage is clamped to 0–100, and a total of 0 or less gives 0. For
                    // example, 512 of 1024 bytes shows 50, and 1100 of 1000 shows 100.
                    _tipsMessageWindow?.UpdateProgress(safeProgress, downloadStatusText);
                });
            });

            // 等待TaskCompletionSource.Task完成
            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// 记录素材编辑埋点
        /// </summary>
        private void TrackMediaEdit(MediaTypeManagerOperationType operationType, string pageName = "", string value = "")
        {
            // A null playlist model is tracked with an empty name rather than skipped.
            ProgramEditTrackingHelper.Track(operationType, PlayListModel?.Name ?? string.Empty, pageName, value);
        }

        #endregion
    }
}
