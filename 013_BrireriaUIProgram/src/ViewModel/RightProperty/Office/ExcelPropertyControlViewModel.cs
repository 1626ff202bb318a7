/*
 * Drives the property panel for a spreadsheet-style Office widget, adding play type (scroll or
 * static), scroll speed and a fixed-row count to the base Office view model. When a widget is
 * selected, OnSetWidgetData copies values from OfficeData into these properties and subscribes to
 * OfficeData changes. It also pushes the image list, header and duration into the
 * DocumentWidgetPreview registered under the widget's Uuid. User edits arrive through the
 * OnPropertyChanged override, which writes them back into OfficeData, updates the preview and
 * re-renders the page images. IsDurationVisible and IsDurationEnabled are computed from IsJt, the
 * play type and the device model, so a change to any of those raises notifications for both.
 */
using System.ComponentModel;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Helper.Office;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Brireria.UI.Program.ViewModel.RightProperty.Office;

    /// <summary>
    /// 表格节目右边的属性视图视图模型
    /// </summary>
    public class ExcelPropertyControlViewModel : OfficePropertyControlViewModel
    {
        #region 私有字段

        /// <summary>
        /// Kept from OnSetDeviceModel so that IsDurationEnabled can query the device's
        /// page-duration capability in scroll mode.
        /// </summary>
        private DeviceModel? _deviceModel;
        private bool _isCheckedPlayTypeScroll;
        private int _fixedRows;
        /// <summary>
        /// Starts at 3 and is replaced by the stored scroll speed when a widget with OfficeData is
        /// loaded.
        /// </summary>
        private int _speedStep = 3;

        #endregion

        #region 构造方法
        /// <summary>
        /// 表格右边的属性视图视图模型构造方法
        /// </summary>
        public ExcelPropertyControlViewModel()
        {
            
        }
        #endregion

        #region 公共方法

     
        
        /// <summary>
        /// Refreshes the preview's picture list, header image and duration from OfficeData and the
        /// selected widget. It does nothing when no DocumentWidgetPreview is registered for the
        /// selected widget's Uuid.
        /// </summary>
        private void UpdateCurrentPageIndex()
        {
            if (PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString()) is DocumentWidgetPreview documentWidgetPreview)
            {
                documentWidgetPreview.SetPictureList(GetImagePaths());
                documentWidgetPreview.SetHeaderPath(OfficeData?.HeadImagePath);
                if (SelectWidget != null)
                {
                    documentWidgetPreview.SetWidgetDuration(SelectWidget.Duration);
                }
            }
        }

        private List<string> GetImagePaths()
        {
            var imageCount = OfficeData?.ImagePaths.Count??0;
            // With no OfficeData or no paths, a new empty list is returned; otherwise the caller
            // gets OfficeData's own list instance.
            if(OfficeData==null||imageCount == 0){
                return new List<string>();
            }
            return OfficeData.ImagePaths;
        }
        /// <summary>
        /// 设置设备型号
        /// </summary>
        /// <param name="deviceModel">设备</param>
        public override void OnSetDeviceModel(DeviceModel? deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            // Stored before the notifications below are raised, so bindings that re-read
            // IsDurationEnabled see the new device.
            _deviceModel = deviceModel;
            
            // 记录设备能力和支持状态的调试信息
            if (deviceModel != null)
            {
                var isSupportPageDuration = deviceModel.IsSupportPageDuration();
                NLogHelper.LogDebug(
                    $"Excel媒体播放时长控制：设备 {deviceModel.Sn} (产品: {deviceModel.ProductName}) 是否支持页面按时长播放: {isSupportPageDuration}");
            }
            else
            {
                NLogHelper.LogDebug("Excel媒体播放时长控制：设备模型为空，使用默认能力集（不支持页面按时长播放）");
            }
            
            // 通知相关属性更新
            RaisePropertyChanged("IsDurationVisible");
            // Both flags are re-raised because IsDurationEnabled depends on the device in scroll
            // mode, and visibility is kept in step with it.
            RaisePropertyChanged("IsDurationEnabled");
        }
        #endregion

        #region 公共属性

        /// <summary>
        ///  是否为JT媒体类型
        /// </summary>
        public new bool IsJt
        {
            get => base.IsJt;
            set
            {
                // Hides the base property rather than overriding it, so the two duration
                // notifications are raised only when IsJt is set through this type, and only on an
                // actual change.
                if (base.IsJt != value)
                {
                    base.IsJt = value;
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }
        /// <summary>
        /// 滚动
        /// </summary>
        public bool IsCheckedPlayTypeScroll
        {
            get => _isCheckedPlayTypeScroll;
            set
            {
                // The previous value is captured before SetProperty overwrites the field, so the
                // log can show the transition.
                var old = _isCheckedPlayTypeScroll;
                // Dependent flags are re-raised only when SetProperty reports that the value
                // changed.
                if(SetProperty(ref _isCheckedPlayTypeScroll, value))
                {
                    NLogHelper.LogDebug($"Excel媒体播放时长控制：播放类型已变更 滚动: {old} -> {value}，将更新播放时长显示和可用性状态");
                    RaisePropertyChanged("IsDurationVisible");
                    RaisePropertyChanged("IsDurationEnabled");
                }
            }
        }

        /// <summary>
        /// 播放时长是否可见：JT节目不可见，其他情况始终可见
        /// </summary>
        public bool IsDurationVisible
        {
            get
            {
                // JT widgets hide the duration entirely; in every other case it is shown, and the
                // play type only feeds the log. The log line runs on each binding read.
                if (IsJt)
                {
                    NLogHelper.LogDebug("Excel媒体播放时长控制：IsDurationVisible = false (原因: JT节目)");
                    return false;
                }
                
                var playType = IsCheckedPlayTypeScroll ? "SCROLL" : "STATIC";
                NLogHelper.LogDebug($"Excel媒体播放时长控制：IsDurationVisible = true (显示样式: {playType})");
                return true;
            }
        }

        /// <summary>
        /// 播放时长是否可编辑：
        /// - 静态：可编辑
        /// - 滚动：设备不支持页面按时长播放时才可编辑
        /// </summary>
        public bool IsDurationEnabled
        {
            get
            {
                if (IsJt)
                {
                    NLogHelper.LogDebug("Excel媒体播放时长控制：IsDurationEnabled = false (原因: JT节目)");
                    return false;
                }

                // Truth table: JT gives false, static gives true, and scroll gives the inverse of
                // device support. For example, in scroll mode on a device that reports
                // page-duration support, the result is false.
                if (!IsCheckedPlayTypeScroll)
                {
                    // 静态模式
                    NLogHelper.LogDebug("Excel媒体播放时长控制：IsDurationEnabled = true (显示样式: STATIC，静态时始终可用)");
                    return true;
                }

                // 滚动模式
                var isSupportPageDuration = _deviceModel.IsSupportPageDuration();
                var result = !isSupportPageDuration;
                var deviceInfo = _deviceModel != null 
                    ? $"设备 {_deviceModel.Sn}" 
                    : "设备为空";
                var reason = isSupportPageDuration ? "设备支持页面按时长播放，滚动时禁用播放时长编辑" : "设备不支持页面按时长播放，滚动时允许编辑播放时长";
                NLogHelper.LogDebug($"Excel媒体播放时长控制：IsDurationEnabled = {result} (显示样式: SCROLL, {deviceInfo}, 能力集IsSupportPageDuration: {isSupportPageDuration}, 原因: {reason})");
                return result;
            }
        }


        /// <summary>
        /// 滚动速度
        /// </summary>
        public int SpeedStep
        {
            get => _speedStep;
            set => SetProperty(ref _speedStep, value);
        }
        
        /// <summary>
        /// 固定行数
        /// </summary>
        public int FiledRows
        {
            get => _fixedRows;
            set => SetProperty(ref _fixedRows, value);
        }

        #endregion

        #region 重写

        protected override void OnSetWidgetData(WidgetData? value)
        {
            // The base call reads OfficeData from the widget metadata and must run first, because
            // everything below reads OfficeData.
            base.OnSetWidgetData(value);
            if (value == null)
            {
                return;
            }
            if (OfficeData != null)
            {
                // The pixel-speed flag is cleared here and again whenever SpeedStep is written, so
                // a widget shown in this panel keeps it false.
                OfficeData.ScrollAttributes.Effect.SpeedByPixelEnable = false;
                OfficeData.PropertyChanged -= OfficeDataOnPropertyChanged;
                // Removing before adding keeps a single subscription when the same OfficeData is
                // selected again. This private handler is separate from the base class's virtual
                // one of the same name, which the base also subscribes.
                OfficeData.PropertyChanged += OfficeDataOnPropertyChanged;
                // FiledRows is loaded before the play type. If the play-type change handler then
                // runs, it copies the already loaded FiledRows into OfficeData.FixedRows. Each
                // assignment here that changes a value also runs its case in OnPropertyChanged.
                FiledRows = OfficeData!.FixedRows;
                IsCheckedPlayTypeScroll = OfficeData.Type == Core.Program.Models.Enums.SwitchingType.SCROLL;
                MaxAnimation = OfficeData.OnePageDuration;
                SpeedStep = OfficeData.ScrollAttributes.Effect.Speed;
            }
            // Runs even without OfficeData, in which case the preview receives an empty picture
            // list and a null header.
            UpdateCurrentPageIndex();
        }

        private void OfficeDataOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only an ImagePaths change refreshes the preview, but every OfficeData change is
            // saved.
            if (e.PropertyName == "ImagePaths")
            {
                UpdateCurrentPageIndex();
            }
            SaveWidgetData();
        }

        /// <summary>
        /// 属性改变的事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">数据</param>
        protected override void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The base handles SelectedAnimationType; the cases below cover the Excel-specific
            // properties.
            base.OnPropertyChanged(sender, e);
            DocumentWidgetPreview? documentWidgetPreview = null;
            // The preview may be missing, so every preview call below is null-conditional.
            if (PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString()) is DocumentWidgetPreview widgetPreview)
            {
                documentWidgetPreview = widgetPreview;
            }
            switch (e.PropertyName)
            {
                case "IsCheckedPlayTypeScroll":
                    if (SelectWidget != null && OfficeData != null)
                    {
                        OfficeData.Type = IsCheckedPlayTypeScroll
                            ? Core.Program.Models.Enums.SwitchingType.SCROLL
                            : Core.Program.Models.Enums.SwitchingType.STATIC;
                        // Static mode writes 0 into OfficeData.FixedRows and clears the header,
                        // while FiledRows keeps its value. For example, with FiledRows 2,
                        // switching to static stores 0, and switching back to scroll stores 2
                        // again.
                        if (!IsCheckedPlayTypeScroll)
                        {
                            OfficeData.FixedRows = 0;
                            documentWidgetPreview?.SetHeaderPath("");
                        }else{
                            OfficeData.FixedRows = FiledRows;
                        }
                        documentWidgetPreview?.SetDisplayType(OfficeData.Type);
                        // A change in play type or fixed rows changes the rendered pages, so the
                        // images are regenerated.
                        ReLoadOfficePictureList(SelectWidget);
                    }
                    break;
                case "SpeedStep":
                    if (SelectWidget != null && OfficeData != null)
                    {
                        OfficeData.ScrollAttributes.Effect.Speed = SpeedStep;
                        OfficeData.ScrollAttributes.Effect.SpeedByPixelEnable = false;
                        documentWidgetPreview?.SetWidgetScrollSpeed(SpeedStep);
                        SaveWidgetData();
                    }
                    break;
                case "FiledRows":
                    if (SelectWidget != null && OfficeData != null && SelectWidgetContainer!=null)
                    {
                        // Fixed rows are allowed only when the selected widget is alone in its
                        // container.
                        var hasOther = SelectWidgetContainer.Contents.Widgets.Any(x=>x.Uuid != SelectWidget.Uuid);
                        // For example, OfficeData.FixedRows is 0 and the user enters 2 while
                        // another widget shares the container. The tip is shown and FiledRows is
                        // set back to 0. That assignment re-enters this case, takes the else
                        // branch, writes 0 and reloads.
                        if (FiledRows > 0 && hasOther)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ExcelFixRowsTips"), ResultType.Info, 3);
                            FiledRows = OfficeData.FixedRows;
                        }else{
                            OfficeData.FixedRows = FiledRows;
                            ReloadOfficePictureList();
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// 重载图片
        /// </summary>
        public void ReloadOfficePictureList()
        {
            // Public entry point that does nothing when no widget is selected.
            if (SelectWidget != null)
            {
                ReLoadOfficePictureList(SelectWidget);
            }
        }
        private void ReLoadOfficePictureList(WidgetData selectWidget)
        {
            // The preview is looked up from SelectWidget while the conversion runs on the widget
            // passed in; both callers pass SelectWidget.
            DocumentWidgetPreview? documentWidgetPreview = null;
            if (PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString()) is DocumentWidgetPreview widgetPreview)
            {
                documentWidgetPreview = widgetPreview;
            }
            // The loading indicator is turned on before conversion and turned off in the
            // completion callback, whatever code is reported.
            documentWidgetPreview?.SetLoadingShow(true);
            // 表格预览    
            OfficeToImageGroupHelper.OfficeToImageGroup(selectWidget, code =>
            {
                documentWidgetPreview?.SetLoadingShow(false);
            });
        }

        #endregion
    }
